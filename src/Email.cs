/*
 * Static helpers that check an email address by letting MailAddress parse it, and that send an
 * HTML message over SMTP; both report failure as false instead of throwing.
 */
using System;
using System.Net.Mail;

namespace Lorlarix
{
    /// <summary>
    /// Provides Email specific operations.
    /// </summary>
    public class Email
    {
        /// <summary>
        /// Determines if string is valid Email Address.
        /// </summary>
        /// <param name="emailAddress">string to test.</param>
        /// <returns>boolean value.</returns>
        public static bool ValidateEmailAddress(string emailAddress)
        {
            try
            {
                // Only the constructor's success matters; the parsed address is discarded, and a
                // null or empty string throws and yields false.
                new MailAddress(emailAddress);
                return true;
            }
            catch
            {
                return false;            
            }
        }

        /// <summary>
        /// Sends Email.
        /// </summary>
        /// <param name="recipient">Who to receive the email.</param>
        /// <param name="sender">Who is sending the email.</param>
        /// <param name="subject">Email subject.</param>
        /// <param name="body">Email body.</param>
        /// <returns>bool value.</returns>
        public static bool SendEmail(string recipient, string sender, string subject, string body)
        {
            try
            {
                // create and configure message
                using (MailMessage msg = new MailMessage(sender, recipient, subject, body))
                using (var smtp = new SmtpClient())
                {
                    msg.IsBodyHtml = true; 
                    // send message
                    smtp.UseDefaultCredentials = true;
                    smtp.Send(msg);
                }
                return true;
            }
            catch (Exception)
            {
                // Every failure, from a bad address to an unreachable server, collapses into
                // false, so callers cannot tell the causes apart.
                return false;            
            }
        }
    }
}
