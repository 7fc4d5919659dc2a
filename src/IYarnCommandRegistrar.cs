/// <summary>
/// Takes a handler delegate under a command name and returns a bool result.
/// </summary>
public interface IYarnCommandRegistrar
{
    bool TryRegisterCommand(string commandName, System.Delegate handler);
}
