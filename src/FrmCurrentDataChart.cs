/*
 * Displays a live curve of short samples in a window that runs its own message loop on a
 * background STA thread. ShowChart clears the samples, then either shows the window again or
 * starts that thread and waits until the window handle exists. Setting Data from any thread
 * appends a sample under a lock on the point list and asks for a repaint through OnUI. Chart_Paint
 * builds the scaled curve inside the same lock, so it does not read the list while Data is
 * appending to it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Evvalix
{
    /// <summary>
    /// 电流曲线窗口：在自己的界面线程中显示，每个数据点加入当前曲线
    /// </summary>
    public class FrmCurrentDataChart : Form
    {
        private readonly List<short> points = new List<short>();
        private readonly Panel chart = new Panel { Dock = DockStyle.Fill, BackColor = Color.White };

        public FrmCurrentDataChart()
        {
            ClientSize = new Size(600, 320);
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(chart);
            chart.Paint += Chart_Paint;
            FormClosing += (sender, e) =>
            {
                //关闭框只隐藏窗口，下次测试仍用此窗口
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    Hide();
                }
            };
        }

        public string Title { get { return Text; } set { OnUI(() => Text = value); } }

        public short Data
        {
            // Gives the most recent sample, or 0 when no sample has arrived since the last
            // ShowChart.
            get { lock (points) { return points.LastOrDefault(); } }
            set
            {
                lock (points)
                {
                    points.Add(value);
                }
                OnUI(chart.Invalidate);
            }
        }

        public void ShowChart()
        {
            lock (points)
            {
                points.Clear();
            }
            if (IsHandleCreated)
            {
                OnUI(Show);
                return;
            }
            // The first show runs the form's message loop on its own STA background thread. The
            // loop below then waits until the handle exists, so that later OnUI calls from other
            // threads marshal to that thread.
            var thread = new Thread(() => Application.Run(this)) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            while (!IsHandleCreated)
            {
                Thread.Sleep(10);
            }
        }

        public void CloseChart()
        {
            OnUI(Hide);
        }

        private void Chart_Paint(object sender, PaintEventArgs e)
        {
            PointF[] curve;
            lock (points)
            {
                // The vertical scale is the largest sample plus a quarter, and at least 1. Samples
                // {0, 400} give max 500, so 400 plots 80% of the way up the drawable height. An
                // empty list gives 0 through DefaultIfEmpty, so max becomes 1.
                var max = Math.Max(1, points.DefaultIfEmpty().Max(p => (int)p) * 5 / 4);
                // Samples are spread evenly across the width inside 10-pixel margins. Max(1, ...)
                // keeps a single sample from dividing by zero.
                var step = (chart.Width - 20f) / Math.Max(1, points.Count - 1);
                curve = points.Select((p, i) => new PointF(10 + i * step, chart.Height - 10 - p * (chart.Height - 20f) / max)).ToArray();
            }
            e.Graphics.DrawString($"{Text}  {Data}", Font, Brushes.Black, 10, 10);
            // DrawLines needs at least two points, so zero or one sample draws only the caption.
            if (curve.Length > 1)
            {
                e.Graphics.DrawLines(Pens.Blue, curve);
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
