/*
 * A bare prompt form that only sets its caption.
 */
using System.Windows.Forms;

namespace Evvalix
{
    /// <summary>
    /// 提示窗口
    /// </summary>
    public class FrmTip : Form
    {
        public FrmTip()
        {
            Text = "提示";
        }
    }
}
