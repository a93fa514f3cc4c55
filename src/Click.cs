using System;
using System.Windows.Forms;

namespace BranoNex
{
    /// <summary>
    /// The click timer that tells single from double clicks. Every press raises MouseDown; a second
    /// press within SystemInformation.DoubleClickTime raises DoubleClick, and a press with no second
    /// one raises MouseClick once that time has passed. The events carry the sender and args given
    /// to MousePress.
    /// </summary>
    public class Click
    {
        public event MouseEventHandler MouseClick;
        public event MouseEventHandler DoubleClick;
        public event MouseEventHandler MouseDown;

        private readonly Timer timer = new Timer();
        private object pressSender;
        private MouseEventArgs pressArgs;

        public Click()
        {
            timer.Interval = SystemInformation.DoubleClickTime;
            timer.Tick += new EventHandler(TimerTick);
        }

        public void MousePress(object sender, MouseEventArgs e)
        {
            MouseDown?.Invoke(sender, e);
            if (timer.Enabled)
            {
                timer.Stop();
                DoubleClick?.Invoke(sender, e);
                return;
            }
            pressSender = sender;
            pressArgs = e;
            timer.Start();
        }

        private void TimerTick(object sender, EventArgs e)
        {
            timer.Stop();
            MouseClick?.Invoke(pressSender, pressArgs);
        }
    }

    /// <summary>
    /// Gives an IClickThread owner the click timer's split into its ClickMouseClick,
    /// ClickDoubleClick and ClickMouseDown.
    /// </summary>
    public class ClickThread
    {
        private readonly Click click = new Click();

        public ClickThread(IClickThread owner)
        {
            click.MouseClick += new MouseEventHandler(owner.ClickMouseClick);
            click.DoubleClick += new MouseEventHandler(owner.ClickDoubleClick);
            click.MouseDown += new MouseEventHandler(owner.ClickMouseDown);
        }

        public void MousePress(object sender, MouseEventArgs e)
        {
            click.MousePress(sender, e);
        }
    }
}
