// Stand-in for Eto.Forms / Eto.Drawing over Windows Forms (own code written from SonoSaver's callers; not Eto's sources).
namespace Eto.Forms
{
    public enum DialogResult { None, Ok, Cancel, Yes, No, Abort, Ignore, Retry }
    public enum MessageBoxButtons { OK, OKCancel, YesNo, YesNoCancel }
    public enum MessageBoxType { Information, Warning, Error, Question }
    public enum MessageBoxDefaultButton { Default, OK, Yes, No, Cancel }
    public enum WindowState { Normal, Maximized, Minimized }
    public enum Orientation { Vertical, Horizontal }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextAlignment { Left, Center, Right }
    public enum FileAction { OpenFile, SaveFile, SelectFolder }
}
