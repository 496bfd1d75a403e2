/// <summary>
/// A console command: takes the words after the command name and returns the reply shown in the
/// console.
/// </summary>
public delegate string ConsoleCommandCallback(params string[] args);
