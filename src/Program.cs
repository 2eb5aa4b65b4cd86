using System;
using System.IO;
using System.Net.Mail;

namespace SendEmail
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {

                string strSmtpServer = "smtp.gmail.com";
                string strFromEmail = "alerts@mailer.example";
                string strPassword = "YOUR_SMTP_PASSWORD";
                string strToEmail = "recipient@mailer.example";
                string strPort = "587";
                string strSubject = "test";
                string strBody = "testbody";
                string strAttachment = "d:\\user\\test1.txt";

                // Arguments are positional: server, from, password, to, port, subject, body,
                // attachment. Trailing ones may be omitted and then keep the defaults above.
                if (args.Length > 0)
                {
                    for (int i = 0; i < args.Length; i++)
                    {
                        // Index 2 is the password, so it is masked here to keep it out of the
                        // console output.
                        Console.WriteLine("args[{0}] == {1}", i, i == 2 ? "***" : args[i]);
                    }
                    if (args[0] != null)
                    {
                        strSmtpServer = args[0];
                    }
                    if (args.Length > 1 && args[1] != null)
                    {
                        strFromEmail = args[1];
                    }
                    if (args.Length > 2 && args[2] != null)
                    {
                        strPassword = args[2];
                    }
                    if (args.Length > 3 && args[3] != null)
                    {
                        strToEmail = args[3];
                    }
                    if (args.Length > 4 && args[4] != null)
                    {
                        strPort = args[4];
                    }
                    if (args.Length > 5 && args[5] != null)
                    {
                        strSubject = args[5];
                    }
                    if (args.Length > 6 && args[6] != null)
                    {
                        strBody = args[6];
                    }
                    if (args.Length > 7 && args[7] != null)
                    {
                        strAttachment = args[7];
                    }

                }
                else if (args.Length == 0)
                {
                    // The registry is read only when no arguments are given. If the key is absent,
                    // the defaults above stand and a send is still attempted.
                    var reg = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("ActivityReporter");
                    if (reg != null)
                    {
                        strSmtpServer = "smtp.gmail.com";
                        strFromEmail = "alerts@mailer.example";
                        strPassword = "YOUR_SMTP_PASSWORD";
                        strToEmail = "recipient@mailer.example";
                        strPort = "587";

                        Microsoft.Win32.RegistryKey emailKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("ActivityReporter\\Email");
                        // The recipient from the "ToA" value replaces the one set just above.
                        strToEmail = emailKey.GetValue("ToA").ToString();
                        strSubject = "Report";
                        strBody = "Hello User, Selnetec's activity reporter report is attached.\n";
                        strAttachment = Path.Combine("Reports", "temp", "Reports.zip");
                    }
                }
                else
                {
                    strSmtpServer = "smtp.gmail.com";
                    strFromEmail = "alerts@mailer.example";
                    strPassword = "YOUR_SMTP_PASSWORD";
                    strToEmail = "recipient@company.example";
                    strPort = "587";
                    strSubject = "Email Sent Testing";
                    strBody = "Test Mail for sending Email";
                    strAttachment = "D:\\Sample_Report_09082023.zip";
                }
                // Every setting except the attachment must be non-empty before sending. For
                // example, an empty subject given on the command line skips the send without any
                // log entry.
                if(strSmtpServer != "" && strFromEmail != "" && strPassword != "" && strToEmail != "" && strPort != "" && strSubject != "" && strBody != "")
                    SendEmail(strSmtpServer, strFromEmail, strPassword, strToEmail, strPort, strSubject, strBody, strAttachment);
            }
            catch (Exception ex)
            {
                // Only errors raised before SendEmail reach here, such as a missing registry
                // subkey. SendEmail catches and logs its own failures.
                Console.WriteLine(ex.ToString());
            }
        }


        private static void SendEmail(string strSmtpServer, string strFromEmail, string strPassword, string strToEmail, string strPort, string strSubject, string strBody, string strAttachment)
        {

            try
            {
                
                // Specify the path and name of the log file
                string logFilePath = "log.txt";

                // Create the log file and write some text to it
                using (StreamWriter writer = new StreamWriter(logFilePath, true))
                {
                    // This line is written before sending, so every attempt leaves a timestamp
                    // even when the send fails. A "Success" line follows only if Send returns.
                    writer.WriteLine("New file created: {0}", DateTime.Now.ToString());
                    writer.WriteLine("Test");
                }

                using MailMessage oMessage = new MailMessage();
                using SmtpClient smtp = new SmtpClient();

                //Email ID you are sending email from
                oMessage.From = new MailAddress(strFromEmail);

                // recipient's email ID
                oMessage.To.Add(strToEmail);

                // enter email subject
                oMessage.Subject = strSubject;

                // Enter the email body
                oMessage.Body = strBody;

                // Enter Path to attachment (if any)

                // A relative path resolves against the working directory, not the executable's
                // folder. If the file is missing, the mail is still sent without an attachment.
                if (File.Exists(strAttachment))
                {
                    oMessage.Attachments.Add(new Attachment(strAttachment));
                }

                // The port is parsed below with int.Parse. A non-numeric value throws
                // FormatException, which the catch block logs instead of sending.
                smtp.Host = strSmtpServer;

                // change the port number as per your server
                smtp.Port = int.Parse(strPort);
                smtp.UseDefaultCredentials = false;
                smtp.Credentials = new System.Net.NetworkCredential(strFromEmail, strPassword);
                // On port 587, System.Net.Mail upgrades the plain connection with STARTTLS when
                // this is set.
                smtp.EnableSsl = true;
                smtp.Send(oMessage);

                // Append some text to the log file
                using (StreamWriter writer = new StreamWriter(logFilePath, true))
                {
                    writer.WriteLine("Success");
                }
                
            }
            catch (Exception ex)
            {
                // This is the same relative log file as the success path, so failures and
                // successes interleave in one file.
                string logFilePath = "log.txt";
                Console.WriteLine(ex.ToString());
                using (StreamWriter writer = new StreamWriter(logFilePath, true))
                {
                    writer.WriteLine(ex.ToString());
                }
            }
        }
    }
}
