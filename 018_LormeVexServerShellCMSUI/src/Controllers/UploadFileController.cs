/*
 * Backs a file-upload dialog: the GET Index renders the form with a list of resize presets, the
 * GET Upload checks a proposed file name and answers with a JSON status, and the POST Upload
 * writes the first posted file and then renders the "Done" view with its virtual path. FileUpload
 * does the validation and the writing. The preset list's values are "width*height" strings built
 * by PopulateImagePresetList, and the POST reads back only the width before the '*'. When that
 * width parses, the file goes through ResizeImage and an image service first; otherwise the raw
 * stream is stored.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Web;
using System.Web.Mvc;
using LormeVexServer.Core;
using LormeVexServer.Configuration;
using LormeVexServer.ImageLibrary;
using LormeVexServer.Shell.CMS.Hosting;

namespace LormeVexServer.Shell.CMS.UI.Controllers
{
    /// <summary>
    /// Controller for upload content controller
    /// </summary>
    public class UploadFileController : Controller
    {
        /// <summary>
        /// Displays the upload pages
        /// </summary>
        /// <returns>Returns the configuration</returns>
        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult Index()
        {
            // ViewData lasts for one request only, so every render of the form rebuilds the list,
            // including the POST path with no file.
            ViewData["ImagePresets"] = PopulateImagePresetList();

            return View();
        }

        /// <summary>
        /// Runs controls if file already exists
        /// </summary>
        /// <param name="targetDirectoryPath"></param>
        /// <param name="fileName"></param>
        /// <param name="newPageFolderId"></param>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult Upload(string targetDirectoryPath, string fileName, int newPageFolderId)
        {
            // Keeps only the part after the last directory separator, so a client value like
            // "a/b/c.jpg" is validated as "c.jpg".
            fileName = Path.GetFileName(fileName);

            var uploadService = new FileUpload(targetDirectoryPath, fileName, newPageFolderId);
            FileUploadResult validationStatus = uploadService.ValidateUpload();
            // A Failure from ValidateUpload is kept as it is; any other status, success included,
            // becomes a warning when the extension is not an image extension, e.g. "notes.txt".
            if (validationStatus.Status != FileUploadStatus.Failure && !IsFileImage(fileName))
            {
                validationStatus.Status = FileUploadStatus.FileNotImageWarning;
                validationStatus.StatusMessage = LanguageManager.Instance.Translate("/shell/cms/hosting/fileupload/fileisnotimage");
            }
            
            // AllowGet is required for Json to answer a GET; the status enum goes out as its name.
            return Json(new { MessageType = (validationStatus.Status.ToString()), Message = validationStatus.StatusMessage }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Displays the upload
        /// </summary>
        /// <param name="targetDirectoryPath">target directory</param>
        /// <param name="altText">alt text</param>
        /// <param name="imagePresets">Image Presets</param>
        /// <param name="newPageFolderId">New page Id</param>
        /// <param name="replaceFile">Replace file</param>
        /// <returns>Returns the done view</returns>
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult Upload(string targetDirectoryPath, string altText, string imagePresets, int newPageFolderId, bool replaceFile)
        {
            // With no posted file, nothing is written and the form is shown again.
            if (Request.Files.Count == 0)
            {
                ViewData["ImagePresets"] = PopulateImagePresetList();
                return View("Index");
            }

            // Only the first posted file is used; any others are ignored.
            HttpPostedFileBase file = Request.Files[0];
            string fileName = Path.GetFileName(file.FileName);
            var fileUploadServices = new FileUpload(targetDirectoryPath, fileName, newPageFolderId);

            int width;
            // For "640*480" the split gives "640", so width is 640; the empty "no resize" value or
            // a non-numeric first part stores the original stream unchanged.
            if (!string.IsNullOrEmpty(imagePresets) && int.TryParse(imagePresets.Split('*')[0], out width))
            {
                using (Stream resizedImage = ResizeImage(file, width))
                {
                    fileUploadServices.CreateFile(resizedImage, replaceFile);
                }
            }
            else
                fileUploadServices.CreateFile(file.InputStream, replaceFile);

            ViewData["AltText"] = altText;
            // Uses the directory and file name as FileUpload holds them and turns their
            // combination into an application-absolute path for the view.
            ViewData["VirtualPath"] = VirtualPathUtility.ToAbsolute(VirtualPathUtility.Combine(fileUploadServices.TargetDirectoryPath, fileUploadServices.FileName));
            
            return View("Done");
        }

        /// <summary>
        /// Resizes image
        /// </summary>
        /// <param name="inputFile">Input file</param>
        /// <param name="width">Width</param>
        /// <returns></returns>
        private Stream ResizeImage(HttpPostedFileBase inputFile, int width)
        {
            var imageServiceClient = new ImageServiceClient("ImageServiceClientEndPoint");
            
            // The whole upload is read into one buffer sized by ContentLength.
            byte[] image = new byte[inputFile.ContentLength];
            inputFile.InputStream.Read(image, 0, image.Length);

            var imageOperation = new ImageOperation(ImageEditorCommand.ResizeWidth, width, 0);
            var operations = new List<ImageOperation>();
            operations.Add(imageOperation);

            byte[] result = imageServiceClient.RenderImage(image, operations, inputFile.ContentType, 1.0f, 70);

            // The caller owns the returned stream; the POST disposes it through its using block.
            return new MemoryStream(result);
        }

        /// <summary>
        /// Fecths the presets
        /// </summary>
        /// <returns></returns>
        private List<SelectListItem> PopulateImagePresetList()
        {
            List<SelectListItem> selectListItems = new List<SelectListItem>();

            string noresizeText = LanguageManager.Instance.Translate("/shell/cms/uploadfile/controller/noresize");
           
            // The default item has an empty value, and an empty imagePresets makes the POST skip
            // resizing.
            selectListItems.Add(new SelectListItem() { Text = noresizeText, Value = string.Empty, Selected = true });

            foreach (LormeVexServer.Configuration.ImageEditor.PresetElement preset in LormeVexServerSection.Instance.ImageEditorSettings.SizePresets)
            {
                string val = string.Format("{0}*{1}", preset.Width, preset.Height);
                // Translated language key if one is set, else the preset's name; if that is empty,
                // the "width*height" value is shown instead.
                string txt = string.IsNullOrEmpty(preset.LanguageKey) ? preset.Name : LanguageManager.Instance.Translate(preset.LanguageKey);
                if (string.IsNullOrEmpty(txt))
                    txt = val;
                selectListItems.Add(new SelectListItem() { Text = txt, Value = val });
            }
            
            return selectListItems;
        }

        /// <summary>
        /// Is image the uploaded file
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <returns></returns>
        private bool IsFileImage(string fileName)
        {
            // The extension is lowercased, so ".JPG" matches; a name without an extension gives ""
            // and returns false.
            switch (Path.GetExtension(fileName).ToLower())
            {
                case ".bmp":
                case ".jpg":
                case ".jpeg":
                case ".gif":
                case ".png":
                case ".tif":
                case ".tiff":
                    return true;
            }

            return false;
        }
    }
}
