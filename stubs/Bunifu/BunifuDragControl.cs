// Stand-in for Bunifu's BunifuDragControl (Bunifu.UI.WinForms), which no registry here serves:
// pressing the left mouse button on TargetControl and moving the mouse moves the target's form,
// along the axes that Horizontal and Vertical allow.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Bunifu.Framework.UI
{
    public class BunifuDragControl : Component
    {
        private Control _target;
        private Point? _grab;

        public BunifuDragControl(IContainer container)
        {
            container.Add(this);
        }

        /// <summary>Kept as the designer sets it; the stand-in always drags the whole form.</summary>
        public bool Fixed { get; set; } = true;
        public bool Horizontal { get; set; } = true;
        public bool Vertical { get; set; } = true;

        public Control TargetControl
        {
            get => _target;
            set
            {
                if (_target != null)
                {
                    _target.MouseDown -= OnMouseDown;
                    _target.MouseMove -= OnMouseMove;
                    _target.MouseUp -= OnMouseUp;
                }
                _target = value;
                if (_target != null)
                {
                    _target.MouseDown += OnMouseDown;
                    _target.MouseMove += OnMouseMove;
                    _target.MouseUp += OnMouseUp;
                }
            }
        }

        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                _grab = e.Location;
        }

        private void OnMouseUp(object sender, MouseEventArgs e) => _grab = null;

        /// <summary>The grab point stays under the mouse: the form moves by how far the mouse left it.</summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            Form form = _target.FindForm();
            if (_grab == null || form == null)
                return;
            int dx = Horizontal ? e.X - _grab.Value.X : 0;
            int dy = Vertical ? e.Y - _grab.Value.Y : 0;
            form.Location = new Point(form.Left + dx, form.Top + dy);
        }
    }
}
