/*
 * A single-instance dialog that takes a barcode typed or scanned into a text box and accepted with
 * Enter or the OK button. CreateInstance hands out the one form under a lock. The caller sets
 * Title, Intercept, TotalLength and TargetLength, then reads Barcode after the dialog ends with
 * OK.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Evvalix
{
    /// <summary>
    /// 扫码窗口：扫码枪输入条码后回车
    /// </summary>
    public class FrmScanner : Form
    {
        private static FrmScanner _instance;
        private static readonly object syncObj = new object();
        private readonly Label lblTitle = new Label { Dock = DockStyle.Top, Height = 40, Font = new Font(FontFamily.GenericSansSerif, 12) };
        private readonly TextBox txtCode = new TextBox { Dock = DockStyle.Top, Font = new Font(FontFamily.GenericSansSerif, 14) };
        private readonly Button btnOK = new Button { Dock = DockStyle.Bottom, Text = "确定", Height = 36 };

        public static FrmScanner CreateInstance()
        {
            lock (syncObj)
            {
                return _instance ?? (_instance = new FrmScanner());
            }
        }

        private FrmScanner()
        {
            Text = "扫码";
            ClientSize = new Size(420, 130);
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(txtCode);
            Controls.Add(lblTitle);
            Controls.Add(btnOK);
            // AcceptButton makes the Enter key, as sent after a scan, press OK.
            AcceptButton = btnOK;
            btnOK.Click += (sender, e) => Accept();
            Shown += (sender, e) => txtCode.Focus();
        }

        public string Title { get { return lblTitle.Text; } set { lblTitle.Text = value; } }

        /// <summary>
        /// 是否校验条码长度并截取
        /// </summary>
        public bool Intercept { get; set; }

        public int TotalLength { get; set; }

        public int TargetLength { get; set; }

        public string Barcode { get; private set; }

        private void Accept()
        {
            var code = txtCode.Text.Trim();
            txtCode.Clear();
            txtCode.Focus();
            // Empty input is rejected without a message, and so is input whose length differs from
            // TotalLength when Intercept is on. The box has already been cleared and refocused,
            // and the dialog stays open for the next scan.
            if (code.Length == 0 || (Intercept && code.Length != TotalLength))
            {
                return;
            }
            // With Intercept on, only the first TargetLength characters are kept: a 20-character
            // scan with TargetLength 12 yields its first 12.
            Barcode = Intercept ? code.Substring(0, TargetLength) : code;
            DialogResult = DialogResult.OK;
        }
    }
}
