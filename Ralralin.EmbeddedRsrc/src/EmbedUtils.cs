using System.Windows.Forms;
using System.Reflection;
using System.Drawing;

namespace Ralralin.EmbeddedRsrc
{
    /// <summary>
    /// Codes of cursors used in BuiltIn Cursors Module
    /// </summary>
    public enum CursorsEmbedded
    {
        Photo1, Photo2, ClapOpened, ClapClosed, ZoomIn, ZoomOut
    }


    /// <summary>
    /// Codes of images embedded as icons
    /// </summary>
    public enum IconsEmbedded
    {
        OpenTriangle, CloseTriangle
    }


    public class EmbedUtils
    {
        #region BuiltIn Cursors Module

        /// <summary>
        /// Cursor factory to get one of the cursors contained in DLL resource
        /// </summary>
        /// <param name="cursorCode">The code of the cursor see CursorsEmbedded enum</param>
        /// <returns>The desired cursor</returns>

        protected Cursor GetCursorEmbedded(CursorsEmbedded cursorCode)
        {
            // Stays null for a code with no case, so an enum value added without a matching case
            // yields null rather than an error.
            Cursor c = null;
            try
            {
                switch (cursorCode)
                {
                    case CursorsEmbedded.Photo1:
                        // The resource is looked up in the assembly of the runtime type, so a
                        // subclass in another assembly searches its own assembly, not this one.
                        // Names must match the embedded manifest name exactly, including the
                        // "EmbeddedRsrc." prefix and ".Cur" extension.
                        c = new Cursor(Assembly.GetAssembly(this.GetType()).GetManifestResourceStream("EmbeddedRsrc.Photo1.Cur"));
                        break;

                    case CursorsEmbedded.Photo2:
                        c = new Cursor(Assembly.GetAssembly(this.GetType()).GetManifestResourceStream("EmbeddedRsrc.Photo2.Cur"));
                        break;

                    case CursorsEmbedded.ClapOpened:
                        c = new Cursor(Assembly.GetAssembly(this.GetType()).GetManifestResourceStream("EmbeddedRsrc.ClapOpened.Cur"));
                        break;

                    case CursorsEmbedded.ClapClosed:
                        c = new Cursor(Assembly.GetAssembly(this.GetType()).GetManifestResourceStream("EmbeddedRsrc.ClapClosed.Cur"));
                        break;

                    case CursorsEmbedded.ZoomIn:
                        c = new Cursor(Assembly.GetAssembly(this.GetType()).GetManifestResourceStream("EmbeddedRsrc.ZoomIn.Cur"));
                        break;

                    case CursorsEmbedded.ZoomOut:
                        c = new Cursor(Assembly.GetAssembly(this.GetType()).GetManifestResourceStream("EmbeddedRsrc.ZoomOut.Cur"));
                        break;
                }
            }

            catch
            {
                // A missing resource makes the stream null and the constructor throw; any such
                // failure is reported to callers as a null cursor.
                c = null;
            }

            return c;
        }


        /// <summary>
        /// Cursor factory to get one of the cursors contained in DLL resource
        /// </summary>
        /// <param name="cursorCode">The code of the cursor see CursorsEmbedded enum</param>
        /// <returns>The desired cursor</returns>
        public static Cursor GetCursor(CursorsEmbedded cursorCode)
        {
            Cursor c = null;
            try
            {
                // A throwaway instance is needed because the loader uses GetType() to pick the
                // assembly to search.
                EmbedUtils x = new EmbedUtils();
                c = x.GetCursorEmbedded(cursorCode);
            }

            catch
            {
          
            }

            // Null when the code is unknown or loading failed; callers must check before assigning
            // the cursor.
            return c;
        }


        #endregion

        #region BuiltIn Icons Module

        /// <summary>
        /// Icon factory to get one of the icons contained in DLL resource
        /// </summary>
        /// <param name="iconCode">The code of the icon see IconsEmbedded enum</param>
        /// <returns>The desired icon</returns>

        protected Icon GetIconEmbedded(IconsEmbedded iconCode)
        {
            Icon ic = null;
            try
            {
                switch (iconCode)
                {
                    case IconsEmbedded.OpenTriangle:
                        // Resource names here end in lowercase ".ico", unlike the ".Cur" cursor
                        // names; each must match the embedded name exactly.
                        ic = new Icon(Assembly.GetAssembly(this.GetType()).GetManifestResourceStream("EmbeddedRsrc.OpenTriangle.ico"));
                        break;
                    case IconsEmbedded.CloseTriangle:
                        ic = new Icon(Assembly.GetAssembly(this.GetType()).GetManifestResourceStream("EmbeddedRsrc.CloseTriangle.ico"));
                        break;
                }
            }

            catch
            {
                // Any load failure, including a missing resource, becomes a null icon.
                ic = null;
            }

            return ic;
        }


        /// <summary>
        /// Icon factory to get one of the icons contained in DLL resource
        /// </summary>
        /// <param name="iconCode">The code of the icon see IconsEmbedded enum</param>
        /// <returns>The desired icon</returns>
        public static Icon GetIcon(IconsEmbedded iconCode)
        {
            Icon ic = null;
            try
            {
                EmbedUtils x = new EmbedUtils();
                ic = x.GetIconEmbedded(iconCode);
            }

            catch
            {

            }

            // Null when the code is unknown or loading failed; callers must check.
            return ic;
        }

        #endregion

    }
}
