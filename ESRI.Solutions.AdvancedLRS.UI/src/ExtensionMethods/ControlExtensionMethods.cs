/*
 * Resizes a control's height to fit its wrapped text.
 */
using System.Windows.Forms;

namespace ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods
{
    public static class ControlExtensionMethods
    {
        public static void SetSize(this Control ctrl)
        {
            using (var g = ctrl.CreateGraphics())
            {
                // Wraps text to Width minus Height; height gets 20% extra, rounded up: 30.1
                // becomes 37.
                var size = g.MeasureString(ctrl.Text, ctrl.Font, ctrl.Width - ctrl.Height);
                ctrl.Height = (int)System.Math.Ceiling(size.Height * 1.2);
            }
        }
    }
}
