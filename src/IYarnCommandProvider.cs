/// <summary>
/// Implementers hand their commands to the registrar given to RegisterCommands.
/// </summary>
public interface IYarnCommandProvider
{
    void RegisterCommands(IYarnCommandRegistrar registrar);
}
