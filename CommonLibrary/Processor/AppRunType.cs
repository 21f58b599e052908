/*
 * Run targets; Desktop is 0 and so the default value.
 */
namespace CommonLibrary.Processor;

public enum AppRunType
{
    Desktop,
    Mobile,
    X86,
    X64,
    Arm64,
    Browser,
    Online,
    RemoteWebApp
}
