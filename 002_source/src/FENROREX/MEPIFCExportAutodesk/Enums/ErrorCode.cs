/*
 * Result codes for export steps; zero, eNoError, means success.
 */
namespace IFCBridge.Enums
{
    public enum ErrorCode : long
    {
        eNoError = 0,
    }
}
