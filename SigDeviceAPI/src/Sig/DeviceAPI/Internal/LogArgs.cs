namespace Sig.DeviceAPI.Internal;

/// <summary>
/// Log wrappers of method inputs: a secret shows only whether it was given.
/// </summary>
internal sealed class SecretArg<T>
{
    private readonly bool given;
    internal SecretArg(T secret) => given = secret != null;
    public override string ToString() => given ? "(secret)" : "(no secret)";
}

internal sealed class PathArg<T>
{
    private readonly T path;
    internal PathArg(T path) => this.path = path;
    public override string ToString() => $"path = {path}";
}

internal sealed class NameArg<T>
{
    private readonly T name;
    internal NameArg(T name) => this.name = name;
    public override string ToString() => $"name = {name}";
}
