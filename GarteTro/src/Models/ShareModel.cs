/*
 * Lets a rendered screenshot be shared four ways: saved to a chosen image file, copied to the
 * clipboard, saved to a temporary PNG and attached to a mail popup, or printed through a preview
 * dialog. The caller sets RenderedBitmap first, since every action reads it. Each entry in
 * ALLOWED_IMAGE_FILE_TYPES pairs an extension and dialog description with a WPF encoder, and
 * GetCreator picks an entry by a file's extension for both validation and saving. Default names
 * come from GetUniqueSaveSuggestion, which skips names this instance has already written.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using GarteTro.Persistence;

namespace GarteTro.Models
{
    public class JpgImageFileCreator : IShareImageFileCreator
    {
        public BitmapEncoder GetEncoder()
        {
            return new JpegBitmapEncoder();
        }

        public String Description
        {
            get { return "Image (JPG)"; }
        }

        public String Extension
        {
            get { return ".jpg"; }
        }
    }

    public class PngImageFileCreator : IShareImageFileCreator
    {
        public BitmapEncoder GetEncoder()
        {
            return new PngBitmapEncoder();
        }

        public String Description
        {
            get { return "Image (PNG)"; }
        }

        public String Extension
        {
            get { return ".png"; }
        }
    }

    public class TiffImageFileCreator : IShareImageFileCreator
    {
        public BitmapEncoder GetEncoder()
        {
            return new TiffBitmapEncoder();
        }

        public String Description
        {
            get { return "Image (TIFF)"; }
        }

        public String Extension
        {
            get { return ".tiff"; }
        }
    }

    public class BmpImageFileCreator : IShareImageFileCreator
    {
        public BitmapEncoder GetEncoder()
        {
            return new BmpBitmapEncoder();
        }

        public String Description
        {
            get { return "Image (BMP)"; }
        }

        public String Extension
        {
            get { return ".bmp"; }
        }
    }

    public class ShareModel
    {
        /// <summary>
        /// Order matters: the first entry gives the dialog's default extension, and the list order
        /// is the filter order. Extensions are compared lowercase and exactly, so .jpeg and .tif
        /// are not accepted.
        /// </summary>
        public static List<IShareImageFileCreator> ALLOWED_IMAGE_FILE_TYPES = 
            new List<IShareImageFileCreator> { 
                new PngImageFileCreator(), 
                new JpgImageFileCreator(),
                new TiffImageFileCreator(),
                new BmpImageFileCreator() 
            };

        private const String FILENAME_SUGGESTION = "Image_";

        /// <summary>
        /// Base names, without folder or extension, of files written by SaveImage, including
        /// Email's temporary ones; used only to advance the suggestion.
        /// </summary>
        private List<String> mSavedFilesThisSession = new List<string>();

        public BitmapSource RenderedBitmap { get; set; }
        public void SetBitmap(BitmapSource bitmap)
        {
            RenderedBitmap = bitmap;
        }

        #region File validation

        /// <summary>
        /// Recurses from attempt 1 until a name is free: with Image_1 and Image_2 saved, it returns
        /// Image_3. The check is case-sensitive and ignores folder and type, so Image_1.jpg saved
        /// anywhere also blocks Image_1.
        /// </summary>
        private String GetUniqueSaveSuggestion(int attempt = 1) {
            String candidate = FILENAME_SUGGESTION + attempt;
            if (mSavedFilesThisSession.Contains(candidate)){
                return GetUniqueSaveSuggestion(attempt+1);
            }else{
                return candidate;
            }
        }

        private String ValidateFilename(String filename)
        {
            if (GetCreator(filename) == null)
            {
                return String.Format("Sorry, that file type is not supported. Please use one of {0}", String.Join(", ", ALLOWED_IMAGE_FILE_TYPES.Select(t => t.Extension)));
            }
            return String.Empty;
        }

        #endregion

        #region Save
        public void Save()
        {
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.FileName = GetUniqueSaveSuggestion();
            sfd.DefaultExt = ALLOWED_IMAGE_FILE_TYPES.First().Extension;
            // Builds description and pattern pairs in list order: Image (PNG)|*.png|Image
            // (JPG)|*.jpg|Image (TIFF)|*.tiff|Image (BMP)|*.bmp.
            sfd.Filter = String.Join("|", ALLOWED_IMAGE_FILE_TYPES.Select(t => t.Description + "|*" + t.Extension));  //hurray for C# 3!
            sfd.AddExtension = true;
            sfd.Title = "Save Screenshot...";
            // The FileOk handler keeps the dialog open on an unsupported extension, so AttemptSave
            // gets names that GetCreator can match.
            sfd.FileOk += (ValidateFilename);

            bool? result = sfd.ShowDialog();

            if (result.HasValue && result.Value == true)
            {
                AttemptSave(sfd.FileName);
            }
        }

        /// <summary>
        /// Returns false only after telling the user why, which Email relies on.
        /// DirectoryNotFoundException and PathTooLongException derive from IOException, so every IO
        /// failure gets the filesystem message; any other exception, such as one from encoding,
        /// gives Problem sharing screenshot: Encoder error.
        /// </summary>
        private bool AttemptSave(String filename)
        {
            StringBuilder b = new StringBuilder("Problem sharing screenshot");
            try
            {
                SaveImage(filename);
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                if (e is System.UnauthorizedAccessException ||
                    e is System.IO.DirectoryNotFoundException ||
                    e is System.IO.IOException ||
                    e is System.IO.PathTooLongException)
                {
                    b.Append(String.Format(": Could not write to filesystem at {0}", filename));
                }
                else
                {
                    b.Append(": Encoder error.");
                }
            }
            System.Windows.MessageBox.Show(b.ToString());
            return false;
        }

        /// <summary>
        /// Picks the encoder by extension, writes one frame and overwrites any existing file; the
        /// name is recorded only after the write finishes without throwing.
        /// </summary>
        private void SaveImage(String chosenFilename)
        {
            BitmapEncoder encoder = GetCreator(chosenFilename).GetEncoder();
            BitmapFrame outputFrame = BitmapFrame.Create(RenderedBitmap);
            encoder.Frames.Add(outputFrame);
            using (System.IO.FileStream outputStream = System.IO.File.Create(chosenFilename))
            {
                encoder.Save(outputStream);
            }
            mSavedFilesThisSession.Add(System.IO.Path.GetFileNameWithoutExtension(chosenFilename));
        }
        #endregion

        #region Copy
        /// <summary>
        /// Shows a confirmation on success; a failure goes to the console only, and nothing is
        /// shown to the user.
        /// </summary>
        public void Copy()
        {
            try
            {
                System.Windows.Clipboard.SetImage(RenderedBitmap);
                System.Windows.MessageBox.Show("Screen capture has been copied to the clipboard.");
            }
            catch (System.Exception e)
            {
                Console.WriteLine(String.Format("Error copying screenshot to clipboard: {0}", e.ToString()));
                return;
            }
            
        }
        #endregion

        #region Email
        public void Email()
        {
            // Saving under a session-unique name in the temp folder also records that name, so
            // later suggestions move past it.
            String filename = System.IO.Path.Combine(System.IO.Path.GetTempPath(), GetUniqueSaveSuggestion() + ".png");
            // AttemptSave has said why it failed; there is then no file to attach.
            if (!AttemptSave(filename))
            {
                return;
            }
            try
            {
                // The mail popup runs on its own thread, so Email returns while the popup is still
                // open; the catch below covers only creating and starting the thread, not the work
                // done inside it.
                Thread t = new Thread(delegate()
                {
                    MAPI mapi = new MAPI();
                    mapi.AddAttachment(filename);
                    mapi.SendMailPopup("Share from LabQuest Viewer", "");
                }
                    );
                t.SetApartmentState(ApartmentState.STA);
                t.Start();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                System.Windows.MessageBox.Show("Problem opening default email client. Please install Microsoft Outlook or compatible email client and make sure it is set up as the default mail client on this machine.");  
            }
        }
        #endregion

        #region Print
        /// <summary>
        /// Shows a preview first and prints only when the preview returns OK; both objects are
        /// disposed whether or not printing happens.
        /// </summary>
        public void Print()
        {
            PrintPreviewDialog printPreviewDialog = new PrintPreviewDialog();
            PrintDocument printDocument = new PrintDocument();
            // Used as the print job name; unlike a save, this does not record the suggestion, so
            // the suggestion does not advance.
            printDocument.DocumentName = GetUniqueSaveSuggestion() + ".jpg";
            printDocument.PrintPage += new PrintPageEventHandler(Document_PrintPage);
            printDocument.DefaultPageSettings.Landscape = RenderedBitmap.Width > RenderedBitmap.Height;
            printPreviewDialog.Document = printDocument;
            
            if (printPreviewDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                printDocument.Print();
            }
            printDocument.Dispose();
            printPreviewDialog.Dispose();
        }

        /// <summary>
        /// Lowercases the extension and returns the first exact match or null: photo.PNG gives the
        /// PNG creator, while photo.jpeg and a name with no extension give null.
        /// </summary>
        private IShareImageFileCreator GetCreator(String filename)
        {
            return ALLOWED_IMAGE_FILE_TYPES.Where(t => t.Extension.Equals(Path.GetExtension(filename).ToLower())).FirstOrDefault();
        }

        /// <summary>
        /// Draws the bitmap once at the top left of the margins; HasMorePages stays false, so the
        /// job is one page. The bitmap's Width and Height are used as page units unchanged and are
        /// only ever scaled down, width first and then height, each step keeping the aspect ratio.
        /// </summary>
        public void Document_PrintPage(Object sender, PrintPageEventArgs e)
        {
            System.Drawing.Rectangle printRectangle = new System.Drawing.Rectangle(e.MarginBounds.X, e.MarginBounds.Y, (int)RenderedBitmap.Width, (int)RenderedBitmap.Height);
            if (printRectangle.Width > e.MarginBounds.Width)
            {
                // Example: a 1600 by 1200 bitmap in 650 by 900 margins gives a scale of 0.40625,
                // so 650 by 487 after truncation, and the height check below leaves that
                // unchanged.
                double scale = (double)e.MarginBounds.Width / printRectangle.Width;
                printRectangle.Width = (int)(printRectangle.Width * scale);
                printRectangle.Height = (int)(printRectangle.Height * scale);
            }
            if (printRectangle.Height > e.MarginBounds.Height)
            {
                double scale = (double)e.MarginBounds.Height / printRectangle.Height;
                printRectangle.Width = (int)(printRectangle.Width * scale);
                printRectangle.Height = (int)(printRectangle.Height * scale);
            }
            using (Bitmap pageBitmap = BitmapFromSource(RenderedBitmap))
            {
                e.Graphics.DrawImage(pageBitmap, printRectangle);
            }
        }

        /// <summary>
        /// Converts a WPF BitmapSource to a GDI+ Bitmap by encoding it as BMP in memory; the caller
        /// owns and disposes the result, as Document_PrintPage does.
        /// </summary>
        private Bitmap BitmapFromSource(BitmapSource bitmapsource)
        {
            Bitmap bitmap;
            using (MemoryStream outStream = new MemoryStream())
            {
                BmpBitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapsource));
                enc.Save(outStream);
                // GDI+ reads a stream-backed Bitmap lazily, so a copy is returned that does not
                // need the stream once it is closed.
                using (Bitmap streamBitmap = new System.Drawing.Bitmap(outStream))
                {
                    bitmap = new System.Drawing.Bitmap(streamBitmap);
                }
            }
            return bitmap;
        }

        #endregion

        #region Static dialog validation functions
        /// <summary>
        /// FileOk handler wired in Save; setting Cancel keeps the dialog open after the message so
        /// another name can be chosen.
        /// </summary>
        public void ValidateFilename(object sender, System.ComponentModel.CancelEventArgs e) { 
            Microsoft.Win32.SaveFileDialog file = (Microsoft.Win32.SaveFileDialog)sender;
            String result = ValidateFilename(file.FileName);
            if (!String.IsNullOrWhiteSpace(result)){
                System.Windows.MessageBox.Show(result);
                e.Cancel = true;
            }
        }
        
        #endregion
    }
}
