/*
 * Inserts the active subject's thumbnail into the report in place of the field. GenerateContent
 * gets a BitmapFrame from the thumbnail, encodes it as PNG to a temporary file and loads that file
 * through the office GraphicProvider. It places the graphic in a GraphicObjectShape sized from the
 * thumbnail's aspect ratio, then deletes the file. If the thumbnail is neither a BitmapFrame nor a
 * BitmapImage, or the BitmapImage cannot be reloaded, it returns null without touching the field.
 */
using CPSProUI.Reporting;
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using unoidl.com.sun.star.container;
using unoidl.com.sun.star.graphic;
using unoidl.com.sun.star.lang;
using unoidl.com.sun.star.style;
using unoidl.com.sun.star.text;
using uno;
using unoidl.com.sun.star.drawing;
using unoidl.com.sun.star.beans;
using CPSProUI.Providers;

namespace CPSProUI.ReportControls.SubjectInfo
{
    /// <summary>
    /// A plugin that will insert the profile image of the subject into the report.
    /// </summary>
    [ReportSection("SubjectInfo", "ProfileImage", IconSource = "SubjectInformation", OrderIndex = 1)]
    public sealed partial class ProfileImageSectionPlugin : ReportSectionPluginBase
    {
        /// <summary>
        /// Static constructor.
        /// </summary>
        static ProfileImageSectionPlugin()
        {
            // Only writes a line to the console when the type is first used.
            Console.WriteLine("FullNameSectionPlugin.StaticConstructor Invoked");
        }

        /// <summary>
        /// Constructs a new Profile Image section plugin.
        /// </summary>
        public ProfileImageSectionPlugin()
        {
            InitializeComponent();
            this.HasOptions = false;
            this.SetTitle("Profile Image");
            this.SetShortTitle("Profile Image");
        }

        /// <summary>
        /// Generates the content of the plugin into the specified context.
        /// </summary>
        /// <param name="ooContext"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        public override object GenerateContent(OpenOfficeContext ooContext, XTextField field)
        {
            if (field == null || ooContext == null)
                return null;

            XTextRange anchor = field.getAnchor();
            if (anchor != null)
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                // ActiveSubject is dereferenced without a check, so an active subject must be set
                // before generation.
                ImageSource img = SubjectProvider.ActiveSubject.ThumbnailImageSource;
                BitmapFrame thumbn = img as BitmapFrame;
                String tpath = "";

                if (thumbn != null)
                {
                    encoder.Frames.Add(thumbn);
                }
                else if (img is BitmapImage)
                {
                    // A BitmapImage is reloaded from a pack URI built from its original source
                    // string so the encoder gets a BitmapFrame. Any failure here abandons the
                    // insertion and leaves the field untouched.
                    try
                    {
                        thumbn = BitmapFrame.Create((BitmapSource)new BitmapImage(new Uri("pack://application:,,," + (img as BitmapImage).UriSource.OriginalString, UriKind.Absolute)));
                        encoder.Frames.Add(thumbn);
                    }
                    catch
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }

                // GetTempFileName returns an absolute path, so Combine yields that same path with
                // .png appended.
                tpath = Path.Combine(Path.GetTempPath(), "" + Path.GetTempFileName() + ".png");

                FileStream fileStream = new FileStream(tpath, FileMode.Create);

                encoder.Save(fileStream);
                // Closing here flushes the PNG to disk before the GraphicProvider opens it by URL.
                fileStream.Close();

                // The scale factors stretch only the longer side. A 300x200 thumbnail gives w =
                // 1.5 and h = 1, so the shape below is 4500 by 3000; a square thumbnail gives 3000
                // by 3000.
                var w =  thumbn.Width > thumbn.Height  ? thumbn.Width / thumbn.Height : 1;
                var h = thumbn.Height > thumbn.Width ? thumbn.Height / thumbn.Width : 1;

                unoidl.com.sun.star.graphic.XGraphicProvider provider = ooContext.Factory.createInstanceWithContext("com.sun.star.graphic.GraphicProvider",  ooContext.Context) as unoidl.com.sun.star.graphic.XGraphicProvider;
                // Create the array of property values.
                unoidl.com.sun.star.beans.PropertyValue[] valuesProviderParams = new unoidl.com.sun.star.beans.PropertyValue[1];
                // Fill the first entry in the array with the URL of the graphics.
                valuesProviderParams[0] = new unoidl.com.sun.star.beans.PropertyValue();
                valuesProviderParams[0].Name = "URL";
                valuesProviderParams[0].Value = new Any(string.Format("file:///{0}", tpath.Replace("\\", "/")));

                unoidl.com.sun.star.graphic.XGraphic graphic = provider.queryGraphic(valuesProviderParams);


                Object i = (ooContext.Document as unoidl.com.sun.star.lang.XMultiServiceFactory).createInstance("com.sun.star.drawing.GraphicObjectShape");
                unoidl.com.sun.star.drawing.XShape shape = i as unoidl.com.sun.star.drawing.XShape;
                // UNO shape sizes are in hundredths of a millimetre, so the shorter side comes out
                // at 30 mm.
                unoidl.com.sun.star.awt.Size size = new unoidl.com.sun.star.awt.Size((Int32)(3000 * w), (Int32)(3000 * h));
                shape.setSize(size);
                (i as unoidl.com.sun.star.beans.XPropertySet).setPropertyValue("Graphic", new uno.Any(typeof(unoidl.com.sun.star.graphic.XGraphic), graphic));

                unoidl.com.sun.star.text.XTextContent xTextContent = i as unoidl.com.sun.star.text.XTextContent;
                unoidl.com.sun.star.text.XTextCursor textCursor = (anchor.getText() as unoidl.com.sun.star.text.XSimpleText).createTextCursor();
                // The field's text is cleared first. The shape is then inserted at the anchor's
                // start with absorb set, replacing that range.
                anchor.setString("");
                textCursor.getText().insertTextContent(anchor.getStart(), xTextContent, true);

                try
                {
                    // The graphic has already been loaded from the file, so it is no longer
                    // needed. A failed delete is ignored so the report still completes.
                    File.Delete(tpath);
                }
                catch
                {
                }
            }

            return null;
        }


    }
}
