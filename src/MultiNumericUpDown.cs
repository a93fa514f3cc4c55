using System;
using System.Windows.Forms;

namespace BranoNex
{
    /// <summary>
    /// Carries the new value of the up/down control. TrainControl copies it into Speed.
    /// </summary>
    public delegate void OnChangedEventHandler(object sender, int value, System.EventArgs e);
    public delegate void OnLeaveMnudEventHandler( object sender, System.EventArgs e );
    public delegate void OnKeyDownTextBoxEventHandler( object sender, KeyEventArgs e );
    public delegate void OnPreviewKeyDownMnudEventHandler( object sender, PreviewKeyDownEventArgs e );

    public enum BitOrByte { bit, byte1dig, byte2dig, byte3dig, byte4dig, byte5dig, byte6dig, byte7dig, byte8dig }
}
