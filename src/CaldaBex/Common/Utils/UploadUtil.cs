/*
 * Saves one posted file under a site path after checks on presence, extension and size, and
 * reports the outcome in an UploadUtilResult. Exts, MinLen, MaxLen and SaveServerPath must be set
 * before the call. With autoName, a fresh Guid file name is made inside the SaveServerPath folder;
 * without it, SaveServerPath is the file path itself. The site-relative path is returned so
 * callers can store it.
 */
using System;
using System.IO;
using System.Web;

namespace CaldaBex.Common.Utils
{
    /// <summary>
    /// 上传结果
    /// </summary>
    public class UploadUtilResult
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// 提示信息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 保存后的文件网站路径
        /// </summary>
        public string ServerFilePath { get; set; }
    }

    /// <summary>
    /// 文件上传
    /// </summary>
    public class UploadUtil
    {
        /// <summary>
        /// 允许的扩展名
        /// </summary>
        public string[] Exts { get; set; }

        /// <summary>
        /// 最小字节数
        /// </summary>
        public long MinLen { get; set; }

        /// <summary>
        /// 最大字节数
        /// </summary>
        public long MaxLen { get; set; }

        /// <summary>
        /// 保存的网站路径（自动命名时为文件夹，否则为文件本身的路径）
        /// </summary>
        public string SaveServerPath { get; set; }

        /// <summary>
        /// 保存上传的文件
        /// </summary>
        /// <param name="file">上传的文件</param>
        /// <param name="autoName">是否在 SaveServerPath 文件夹里自动取一个新文件名</param>
        /// <returns>上传结果</returns>
        public UploadUtilResult UploadHttpPostedFile(HttpPostedFileBase file, bool autoName)
        {
            // IsSuccess starts false, so each early return is a refusal with only Message set.
            var res = new UploadUtilResult();
            // A missing, zero-length or nameless upload fails before any other check.
            if (file == null || file.ContentLength == 0 || string.IsNullOrWhiteSpace(file.FileName))
            {
                res.Message = "请选择要上传的文件";
                return res;
            }
            // The extension keeps its dot and original case ("a.PNG" gives ".PNG") and is reused
            // for the saved name.
            string ext = Path.GetExtension(file.FileName);
            // Exts entries must include the dot (".png") because they are compared with
            // Path.GetExtension's result, ignoring case.
            if (!VerifyUtil.IsExtension(file.FileName, Exts))
            {
                res.Message = string.Format("不允许上传此类型的文件，只允许：{0}", string.Join(" ", Exts));
                return res;
            }
            // Both bounds are inclusive. MaxLen starts at 0, so unless it is set every non-empty
            // file is refused; the admin settings test expects a 100-byte logo to be refused
            // against a 5120-byte minimum.
            if (file.ContentLength < MinLen || file.ContentLength > MaxLen)
            {
                res.Message = string.Format("文件大小必须在 {0} 至 {1} 字节之间", MinLen, MaxLen);
                return res;
            }
            // The folder loses any trailing slashes before "/" is added, followed by a 32-digit
            // Guid and the lowercased extension: "/Upload/" with "a.PNG" becomes
            // "/Upload/<guid>.png".
            string path = autoName ? SaveServerPath.TrimEnd('/') + "/" + Guid.NewGuid().ToString("N") + ext.ToLower() : SaveServerPath;
            // MapPath turns the site path into the disk path the file is written to.
            file.SaveAs(HttpContext.Current.Server.MapPath(path));
            res.IsSuccess = true;
            res.Message = "文件上传成功";
            // The site-relative path is returned, not the disk path.
            res.ServerFilePath = path;
            return res;
        }
    }
}
