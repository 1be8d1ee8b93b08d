/*
 * Sends single SMTP messages through one client built from host, port and optional credentials.
 * Subject and body are encoded as UTF-8, and failures are thrown to the caller.
 */
using System.Net;
using System.Net.Mail;
using System.Text;

namespace CaldaBex.Common.Utils
{
    /// <summary>
    /// 邮件发送（SMTP）
    /// </summary>
    public class MailUtil
    {
        /// <summary>
        /// The client is created once in the constructor and reused by every Send call.
        /// </summary>
        private SmtpClient _client;

        /// <summary>
        /// 设置邮件服务器
        /// </summary>
        public MailUtil(string host, int port, string uid, string pwd)
        {
            _client = new SmtpClient(host, port);
            // Credentials are attached only when a user name is given; otherwise mail is sent
            // without them.
            if (!string.IsNullOrWhiteSpace(uid))
            {
                _client.Credentials = new NetworkCredential(uid, pwd);
            }
        }

        /// <summary>
        /// 发送邮件，失败时抛出异常
        /// </summary>
        public void Send(string from, string to, string subject, string body, bool isHtml)
        {
            // The message is disposed after sending, but the client is kept for later calls.
            using (var mail = new MailMessage(from, to, subject, body))
            {
                mail.IsBodyHtml = isHtml;
                // UTF-8 for both body and subject keeps non-ASCII text intact.
                mail.BodyEncoding = Encoding.UTF8;
                mail.SubjectEncoding = Encoding.UTF8;
                // Exceptions from the server or from the connection are not caught here.
                _client.Send(mail);
            }
        }
    }
}
