/*
 * Splits segment text into '+' data elements and ':' components for Program's parser, and sends
 * the notification email after a successful conversion.
 */
using System;
using System.Collections;
using System.Net.Mail;
using System.Net;

namespace ENGx2HTML
{
    public class tools
    {
        /// <summary>
        /// Keeps empty parts so positions stay fixed: MID+42++x gives MID, 42, an empty entry and
        /// x. Index 0 is always the segment tag.
        /// </summary>
        private static ArrayList getElements(string data, char delimiter)
        {
            ArrayList result = new ArrayList();
            string[] parts = data.Split(new char[] { delimiter }); 

            foreach (string part in parts)
            {
                result.Add(part);
            }

            return result;
        }

        public static ArrayList getDataElements(string data)
        {
            return getElements(data, '+');
        }

        public static ArrayList getDataSubElements(string data)
        {
            return getElements(data, ':');
        }

        
        /// <summary>
        /// An invalid address throws from MailAddress before the try and reaches Main's outer
        /// catch. Send failures are only printed.
        /// </summary>
        public static void sendEmail(string fromAddress, string toAddress, string server, string user, string passwd, string subject, string body)
        { 
            MailAddress from = new MailAddress(fromAddress);
            MailAddress to = new MailAddress(toAddress);
            MailMessage message = new MailMessage(from, to);
            message.Subject = subject;
            message.Body = body;        

            SmtpClient client = new SmtpClient(server); 

            client.Credentials = new NetworkCredential(user, passwd); 
 
            try 
            { 
                client.Send(message); 
            } 
            catch (Exception e) 
            { 
                Console.WriteLine("Exception  sending email: {0}", e.ToString()); 
            }         
        } 
    }
}
