/*
 * Opens the CaseClicker main form and checks its side menu, view order, close button and drag bar,
 * finding each control by name. Which view is in front is read from the form's child index, and
 * which menu entry is active is read from the colour of its background bitmap.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using CaseClicker;
using Xunit;

public class WindowTests
{
    /// <summary>
    /// Searches all nested controls and takes the first match, so a missing name throws on the
    /// empty result.
    /// </summary>
    private static Control Find(Form form, string name) => form.Controls.Find(name, true)[0];

    /// <summary>
    /// In WinForms a lower child index sits nearer the front, so true means the first view is drawn
    /// over the other; both must be direct children of the form.
    /// </summary>
    private static bool InFront(Form form, string view, string other) =>
        form.Controls.GetChildIndex(Find(form, view)) < form.Controls.GetChildIndex(Find(form, other));

    // Every A_ placeholder is this one flat colour.
    private static bool Active(Form form, string button) =>
        ((Bitmap)Find(form, button).BackgroundImage).GetPixel(1, 1).ToArgb() == Color.FromArgb(0x3A, 0x4F, 0xD0).ToArgb();

    private static Form1 Open()
    {
        // Calling Show and then DoEvents lets the form handle its pending window messages before a
        // test reads it.
        var form = new Form1();
        form.Show();
        Application.DoEvents();
        return form;
    }

    [Fact]
    public void OpensWithTheCaseViewInFront()
    {
        using (Form1 form = Open())
        {
            Assert.True(InFront(form, "kisten1", "inventar1"));
            Assert.True(Active(form, "kisteOeffnenBut"));
            Assert.False(Active(form, "inventarBut"));
        }
    }

    [Fact]
    public void SideMenuSwitchesViewsAndActiveEntry()
    {
        using (Form1 form = Open())
        {
            ((Button)Find(form, "inventarBut")).PerformClick();
            Assert.True(InFront(form, "inventar1", "kisten1"));
            Assert.True(Active(form, "inventarBut"));
            Assert.False(Active(form, "kisteOeffnenBut"));

            // These entries move the active marker but leave the inventory view in front.
            foreach (string entry in new[] { "minigamesBut", "erfolgeBut", "einstellungenBut" })
            {
                ((Button)Find(form, entry)).PerformClick();
                Assert.True(Active(form, entry));
                Assert.False(Active(form, "inventarBut"));
                Assert.True(InFront(form, "inventar1", "kisten1"));
            }

            ((Button)Find(form, "kisteOeffnenBut")).PerformClick();
            Assert.True(InFront(form, "kisten1", "inventar1"));
            Assert.True(Active(form, "kisteOeffnenBut"));
            Assert.False(Active(form, "einstellungenBut"));
        }
    }

    [Fact]
    public void CloseButtonClosesTheWindow()
    {
        // This is not in a using block because the close button is expected to dispose the form.
        Form1 form = Open();
        ((Button)Find(form, "closeWin")).PerformClick();
        Application.DoEvents();
        Assert.True(form.IsDisposed);
    }

    [Fact]
    public void DraggingTheTopBarMovesTheWindow()
    {
        using (Form1 form = Open())
        {
            Control bar = Find(form, "dragBar");
            Point start = form.Location;
            // OnMouseDown and OnMouseMove are protected, so reflection calls them to simulate a
            // drag without real input.
            MethodInfo down = typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic);
            MethodInfo move = typeof(Control).GetMethod("OnMouseMove", BindingFlags.Instance | BindingFlags.NonPublic);
            down.Invoke(bar, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 100, 10, 0) });
            move.Invoke(bar, new object[] { new MouseEventArgs(MouseButtons.Left, 0, 130, 5, 0) });
            // Moving from (100, 10) to (130, 5) is an offset of +30 and -5, which the form must
            // follow.
            Assert.Equal(new Point(start.X + 30, start.Y - 5), form.Location);
        }
    }
}
