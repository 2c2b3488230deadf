using System.Windows.Forms;

namespace CaseClicker
{
    public partial class Kisten : UserControl
    {
        /// <summary>
        /// Shares size and back colour with inventar1 so swapping z-order fully covers the other
        /// view.
        /// </summary>
        public Kisten()
        {
            InitializeComponent();
        }
    }
}
