/*
 * Declares an empty abstract base class whose only constructor is protected.
 */
namespace IFCBridge
{
    public abstract class ExportBridge
    {
        protected ExportBridge() { }
    }
}
