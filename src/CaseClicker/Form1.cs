/*
 * Runs a borderless main window whose left panel of five image buttons picks what fills the
 * content area. The two pages, kisten1 and inventar1, sit at the same place and size, so whichever
 * was brought to front last is the one seen. Each click handler repaints all five buttons, giving
 * the clicked one its A_ image and the rest their N_ images, so only one button looks marked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CaseClicker
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
            // Controls added first lie on top, and inventar1 was added before kisten1, so without
            // this call inventar1 would show at start while kisteOeffnenBut looks marked.
            kisten1.BringToFront();
        }

        private void closeWin_Click(object sender, EventArgs e)
        {
            // The form has no border or caption bar, so this button stands in for the usual close
            // box.
            Close();
        }

        private void dragBar_Paint(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// Shows kisten1 and marks kisteOeffnenBut, the same state the constructor and designer set
        /// up.
        /// </summary>
        private void kisteOeffnen_Click(object sender, EventArgs e)
        {
            kisten1.BringToFront();
            // Each assignment builds a fresh Bitmap copy of the resource, and all five buttons are
            // reset so the previously marked one drops its A_ image.
            kisteOeffnenBut.BackgroundImage = new System.Drawing.Bitmap(Properties.Resources.A_Kiste_öffnen);
            inventarBut.BackgroundImage = new System.Drawing.Bitmap(Properties.Resources.N_Inventar);
            minigamesBut.BackgroundImage = new System.Drawing.Bitmap(Properties.Resources.N_Minigames);
            erfolgeBut.BackgroundImage = new System.Drawing.Bitmap(Properties.Resources.N_Erfolge);
            einstellungenBut.BackgroundImage = new System.Drawing.Bitmap(Properties.Resources.N_Einstellungen);
        }

        private void inventar_Click(object sender, EventArgs e)
        {
            inventar1.BringToFront();
            kisteOeffnenBut.BackgroundImage = new System.Drawing.Bitmap(Properties.Resources.N_Kiste_öffnen);
            inventarBut.BackgroundImage = new System.Drawing.Bitmap(Properties.Resources.A_Inventar);
            minigamesBut.BackgroundImage = new System.Drawing.Bitmap(Properties.Resources.N_Minigames);
            erfolgeBut.BackgroundImage = new System.Drawing.Bitmap(Properties.Resources.N_Erfolge);
            einstellungenBut.BackgroundImage = new System.Drawing.Bitmap(Properties.Resources.N_Einstellungen);
        }

        /// <summary>
        /// Only swaps button images and raises no page, so the page last brought to front stays
        /// visible, as in erfolge_Click and einstellungen_Click.
        /// </summary>
        private void minigames_Click(object sender, EventArgs e)
        {
            kisteOeffnenBut.BackgroundImage = new System.Drawing.Bitmap(Properties.Resources.N_Kiste_öffnen);
            inventarBut.BackgroundImage = new System.Drawing.Bitmap(Properties.Resources.N_Inventar);
            minigamesBut.BackgroundImage = new System.Drawing.Bitmap(Properties.Resources.A_Minigames);
            erfolgeBut.BackgroundImage = new System.Drawing.Bitmap(Properties.Resources.N_Erfolge);
            einstellungenBut.BackgroundImage = new System.Drawing.Bitmap(Properties.Resources.N_Einstellungen);
        }

        private void erfolge_Click(object sender, EventArgs e)
        {
            kisteOeffnenBut.BackgroundImage = new System.Drawing.Bitmap(Properties.Resources.N_Kiste_öffnen);
            inventarBut.BackgroundImage = new System.Drawing.Bitmap(Properties.Resources.N_Inventar);
            minigamesBut.BackgroundImage = new System.Drawing.Bitmap(Properties.Resources.N_Minigames);
            erfolgeBut.BackgroundImage = new System.Drawing.Bitmap(Properties.Resources.A_Erfolge);
            einstellungenBut.BackgroundImage = new System.Drawing.Bitmap(Properties.Resources.N_Einstellungen);
        }

        private void einstellungen_Click(object sender, EventArgs e)
        {
            kisteOeffnenBut.BackgroundImage = new System.Drawing.Bitmap(Properties.Resources.N_Kiste_öffnen);
            inventarBut.BackgroundImage = new System.Drawing.Bitmap(Properties.Resources.N_Inventar);
            minigamesBut.BackgroundImage = new System.Drawing.Bitmap(Properties.Resources.N_Minigames);
            erfolgeBut.BackgroundImage = new System.Drawing.Bitmap(Properties.Resources.N_Erfolge);
            einstellungenBut.BackgroundImage = new System.Drawing.Bitmap(Properties.Resources.A_Einstellungen);
        }
    }
}
