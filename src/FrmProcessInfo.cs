/*
 * Shows an operation prompt and a progress bar in a form whose message loop runs on a background
 * STA thread started by CustomShow. Other threads set Tips, TotalStep and CurrentStep, each
 * marshalled to that thread through OnUI. CustomClose closes the form only once its handle exists.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Evvalix
{
    /// <summary>
    /// 过程提示窗口：在自己的界面线程中显示操作提示与超时进度
    /// </summary>
    public class FrmProcessInfo : Form
    {
        private readonly Label lblTips = new Label { Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericSansSerif, 14), TextAlign = ContentAlignment.MiddleCenter };
        private readonly ProgressBar progress = new ProgressBar { Dock = DockStyle.Bottom };

        public FrmProcessInfo()
        {
            Text = "操作提示";
            ClientSize = new Size(420, 150);
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(lblTips);
            Controls.Add(progress);
        }

        public string Tips { get { return lblTips.Text; } set { OnUI(() => lblTips.Text = value); } }

        public int TotalStep { get { return progress.Maximum; } set { OnUI(() => progress.Maximum = value); } }

        /// <summary>
        /// The value is clamped to the current Maximum, so a step past the total shows a full bar
        /// instead of raising the ProgressBar's out-of-range error.
        /// </summary>
        public int CurrentStep { get { return progress.Value; } set { OnUI(() => progress.Value = Math.Min(value, progress.Maximum)); } }

        public void CustomShow()
        {
            var thread = new Thread(() => Application.Run(this)) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public void CustomClose()
        {
            // Before the message loop has created the handle, this call closes nothing.
            if (IsHandleCreated)
            {
                OnUI(Close);
            }
        }

        private void OnUI(Action action)
        {
            if (InvokeRequired)
            {
                Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
