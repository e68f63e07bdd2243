/*
 * Carries an email's subject and message text as two settable properties.
 */
namespace EasyTrackerDomainModel.DataAccessLayer.Service
{
    public class EmailTemplate
    {
        public string Message { get; set; }
        public string Subject { get; set; }
    }
}
