/*
 * Declares the handler delegate type for events that carry ScanWarningCheckEventArgs.
 */
namespace LANROTEC.Thick.Blowing.Server
{
    public delegate void ScanWarningCheckEventHandler(object sender, ScanWarningCheckEventArgs e);
}
