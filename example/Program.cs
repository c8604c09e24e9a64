// The start: plays the game from typed commands, one a line; the saved game is save.txt beside the program.
using UnityEngine;

public static class Program {
	public static void Main(){
		PlayerPrefs.UseFile(System.IO.Path.Combine(System.AppContext.BaseDirectory, "save.txt"));
		System.Console.Write(Host.Boot());
		string line;
		while((line = System.Console.ReadLine()) != null && line.Trim() != "quit")
			if(line.Trim() != "")
				System.Console.Write(Host.Command(line));
	}
}
