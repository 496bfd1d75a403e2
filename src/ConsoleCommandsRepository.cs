/*
 * Maps command names to callbacks in a lazily created shared instance, and runs a named command
 * with its arguments, returning the callback's string.
 */
using System.Collections.Generic;

public class ConsoleCommandsRepository
{
    private static ConsoleCommandsRepository instance;
    private Dictionary<string, ConsoleCommandCallback> repository;

    public ConsoleCommandsRepository()
    {
        repository = new Dictionary<string, ConsoleCommandCallback>();
    }

    public static ConsoleCommandsRepository Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ConsoleCommandsRepository();
            }
            return instance;
        }
    }

    public void RegisterCommand (string command, ConsoleCommandCallback callback)
    {
        // Assigning through the indexer replaces an earlier callback under the same name instead
        // of throwing.
        repository[command] = new ConsoleCommandCallback (callback.Invoke);
    }

    public bool HasCommand (string command)
    {
        return repository.ContainsKey(command);
    }

    public string ExecuteCommand (string command, string[] args)
    {
        if (HasCommand(command))
        {
            return repository[command].Invoke(args);
        }
        // Unknown names return this text rather than throwing.
        return "Command not found";
    }
}
