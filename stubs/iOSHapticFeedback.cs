// Stand-in for the haptics plug-in: a haptic prints its type.
public class iOSHapticFeedback {
	public enum iOSFeedbackType { ImpactLight, ImpactMedium, Failure }

	public static iOSHapticFeedback Instance = new iOSHapticFeedback();

	public void Trigger(iOSFeedbackType type){ System.Console.WriteLine("Haptic: " + type); }
}
