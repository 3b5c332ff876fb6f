// Stand-in for the e-mail part of Aspose.Email (Aspose.Email.MailMessage), which needs a paid
// licence. A mail message saves as an Outlook .msg e-mail through the MsgKit package.
namespace Aspose.Email
{
    public class SaveOptions
    {
        public static readonly SaveOptions DefaultMsgUnicode = new SaveOptions();
    }

    public class MailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }

        public void Save(string fileName, SaveOptions options)
        {
            using (MsgKit.Email email = new MsgKit.Email(new MsgKit.Sender(string.Empty, string.Empty), Subject ?? string.Empty))
            {
                email.BodyText = Body;
                email.Save(fileName);
            }
        }
    }
}
