/*
 * Builds one mail message from its arguments and sends it with an SmtpClient set from the Smtp
 * section of CContext.Settings. Any exception is logged and returned as the CResult error instead
 * of being thrown.
 */
namespace TWS_ActionsController
{
	using System;
	using System.IO;
	using System.Net.Mail;
	using TWS_Context;
	using TWS_Database;
	using TWS_Logger;

	public class CActionsController
	{
		/// <summary>
		/// Sends a mail through the Smtp settings: into their PickupDirectory when it is set; an empty from takes Smtp:From
		/// </summary>
		public CResult SendEmail(string guidUser, string from, string fromName, string to, string cc, string subject, string body, string bcc)
		{
			var result = new CResult();
			try
			{
				var smtp = CContext.Settings.GetSection("Smtp");
				using var mail = new MailMessage(new MailAddress(string.IsNullOrEmpty(from) ? smtp["From"] : from, fromName), new MailAddress(to));
				mail.Subject = subject;
				mail.Body = body;
				if (!string.IsNullOrEmpty(cc))
				{
					mail.CC.Add(cc);
				}
				if (!string.IsNullOrEmpty(bcc))
				{
					mail.Bcc.Add(bcc);
				}

				using var client = new SmtpClient(smtp["Host"], int.Parse(smtp["Port"]));
				// A set PickupDirectory makes the client write the message as a file into that
				// folder, created first, rather than contact Host.
				if (!string.IsNullOrEmpty(smtp["PickupDirectory"]))
				{
					client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
					client.PickupDirectoryLocation = Directory.CreateDirectory(smtp["PickupDirectory"]).FullName;
				}
				client.Send(mail);
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
				result.ErrorMessage = ex.Message;
			}
			return result;
		}
	}
}
