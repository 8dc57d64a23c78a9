// Stand-in for the Simple MAPI wrapper (MAPI32.dll: logon, recipients, attachments, MAPISendMail)
// used by CPSProUI.EmailDialog. The mail system is a host program, so instead of handing the
// message to the default MAPI client this writes it as an .eml file into a pick-up folder
// (%TEMP%/mapi-outbox, or the folder named by the MAPI_OUTBOX environment variable).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;

namespace SimpleMapi
{
    public class Mapi
    {
        private readonly List<MailAddress> _to = new List<MailAddress>();
        private readonly List<MailAddress> _cc = new List<MailAddress>();
        private readonly List<KeyValuePair<string, string>> _attachments = new List<KeyValuePair<string, string>>();
        private bool _loggedOn;

        public static string OutboxDirectory =>
            Environment.GetEnvironmentVariable("MAPI_OUTBOX") ?? Path.Combine(Path.GetTempPath(), "mapi-outbox");

        /// <summary>Opens a session; the owner window handle is only used by a real client's logon UI.</summary>
        public bool Logon(IntPtr hwnd)
        {
            Directory.CreateDirectory(OutboxDirectory);
            _loggedOn = true;
            return true;
        }

        public void Reset()
        {
            _to.Clear();
            _cc.Clear();
            _attachments.Clear();
        }

        /// <summary>Adds a recipient: name is the address when addr is null, as the callers pass it.</summary>
        public void AddRecip(string name, string addr, bool cc)
        {
            var address = new MailAddress(addr ?? name, name);
            (cc ? _cc : _to).Add(address);
        }

        public void Attach(string path, string name)
        {
            _attachments.Add(new KeyValuePair<string, string>(path, name));
        }

        /// <summary>Writes the message to the outbox; false when not logged on or nothing to send to.</summary>
        public bool Send(string subject, string text)
        {
            if (!_loggedOn || _to.Count + _cc.Count == 0)
                return false;
            using (var message = new MailMessage { From = new MailAddress("mapi@localhost"), Subject = subject ?? "", Body = text ?? "" })
            {
                _to.ForEach(message.To.Add);
                _cc.ForEach(message.CC.Add);
                foreach (var a in _attachments)
                    message.Attachments.Add(new Attachment(a.Key) { Name = a.Value });
                using (var client = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = OutboxDirectory })
                    client.Send(message);
            }
            return true;
        }
    }
}
