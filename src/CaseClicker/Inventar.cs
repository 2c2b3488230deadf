/*
 * Empty page control that Form1 raises when inventarBut is clicked.
 */
using System.Windows.Forms;

namespace CaseClicker
{
    public partial class Inventar : UserControl
    {
        public Inventar()
        {
            InitializeComponent();
        }
    }
}
