/*
 * SmtpClient that always turns on SSL and logs in with the SmtpUserName and SmtpPassword app
 * settings, read each time one is constructed.
 */
using System.Net.Mail;
using System.Net;
using System.Configuration;

namespace EasyTrackerDomainModel.DataAccessLayer.Service
{
    public class EasyTrackerSMTPClient : SmtpClient
    {
        public EasyTrackerSMTPClient()
        {
            EnableSsl = true;
            Credentials = new NetworkCredential(
                    ConfigurationManager.AppSettings["SmtpUserName"],
                    ConfigurationManager.AppSettings["SmtpPassword"]
                );
        }
    }
}
