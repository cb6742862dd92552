/*
 * Renders one mail item as plain text: a block of "label: value" header lines followed by the
 * body. ProcessItem writes the subject first, then extra fields chosen by message class for
 * appointments, tasks and contacts, then sender, recipients, sent time and attachments, and
 * finally picks a body source. The text is wrapped in a TextExportData. Any exception raised while
 * building it is logged and rethrown as an ExportItemException.
 */
namespace Zaltenor.Export.Exporters
{
    using System;
    using System.Linq;
    using System.Text;
    using Zaltenor.Mail;
    using Zaltenor.SmartFormats;
    using log4net;
    using MailDex.Lib.Messaging.Calendar;
    using MailDex.Lib.Messaging.Contacts;
    using MailDex.Lib.Messaging.Tasks;
    using MailDex.Lib.Messaging;
    using MV.Mail;

    /// <summary>
    /// Text exporter built on SimpleExporter. It adds only per-item rendering; DateFormat and
    /// GetAttachmentsAsText are taken from the base class.
    /// </summary>
    internal class TextExporter : SimpleExporter
    {
        /// <summary>
        /// Shared logger that records each item that fails to render before the error is rethrown.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(TextExporter));


        /// <summary>
        /// Passes the profile and date format unchanged to the base class.
        /// </summary>
        public TextExporter(ExportProfile profile, string dateFormat)
            : base(profile, dateFormat)
        {
        }

        /// <summary>
        /// Builds the whole document in memory and returns it as one string wrapped in
        /// TextExportData.
        /// </summary>
        public override IExportData ProcessItem(IMailItem item, DateTime maxExportTime)
        {
            try
            {
                var sb = new StringBuilder();

                // The {0,20} format right-aligns each label in a 20-character field, so the colons
                // line up. For example, a 7-letter label gets 13 leading spaces. Longer labels are
                // not cut and push their colon to the right.
                sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Subject, item.Header.Subject, Environment.NewLine);

                if (item.Header.MessageClass == MessageClass.IPMAppointment)
                {
                    // The item is cast with "as" and then dereferenced. An item of this class that
                    // is not a MessageMailItem therefore throws here and ends up in the catch
                    // block below.
                    Appointment app = ((item as MessageMailItem).Msg).AsAppointment();
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Organizer, app.Sender + " on behalf of " + app.From, Environment.NewLine);
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Location, app.Location, Environment.NewLine);
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Start_Time, string.Format("{0} ({1})", app.StartDate, app.TimeZoneDescription), Environment.NewLine);
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_End_Time, string.Format("{0} ({1})", app.EndDate, app.TimeZoneDescription), Environment.NewLine);
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_All_Day_Event, app.AllDayEvent, Environment.NewLine);
                    // When no reminder is set, the literal "Not set" is written instead of the
                    // reminder time.
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Reminder, ((app.ReminderSet) ? app.ReminderTime.ToString() : "Not set"), Environment.NewLine);
                    // Categories are joined with ", ". A null list prints "Not set", while an
                    // empty list prints an empty value.
                    var strCat = app.NameKeywords != null ? string.Join(", ", app.NameKeywords) : "Not set";
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Category, strCat, Environment.NewLine);

                    // The readable RecurrencePatternString is preferred, and the raw
                    // RecurrencePattern is used only when that string is null. Non-recurring
                    // appointments print "Not set".
                    var recur = app.Recurring ? string.Format("Occurs {0}", (app.RecurrencePatternString == null) ? app.RecurrencePattern : app.RecurrencePatternString) : "Not set";
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Recurrence, recur, Environment.NewLine);
                }
                else if (item.Header.MessageClass == MessageClass.IPMTask)
                {
                    Task task = ((item as MessageMailItem).Msg).AsTask();
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Start_Date, task.StartDate.ToString(), Environment.NewLine);
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Due_Date, task.DueDate.ToString(), Environment.NewLine);
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Reminder, ((task.ReminderSet) ? task.ReminderTime.ToString() : "Not set"), Environment.NewLine);
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Status, task.Status.ToString(), Environment.NewLine);
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Priority, task.Priority.ToString(), Environment.NewLine);
                    var strCat = task.Keywords == null ? "Not set" : string.Join(", ", task.Keywords);
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Category, strCat, Environment.NewLine);
                    // PercentComplete is multiplied by 100 before printing, so a stored 0.25
                    // appears as "25 %".
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Percent_Complete, string.Format("{0} %", task.PercentComplete * 100), Environment.NewLine);
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Importance, task.Importance.ToString(), Environment.NewLine);
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Complete, task.Complete.ToString(), Environment.NewLine);

                    // Tasks print the raw RecurrencePattern whenever FRecurring is set. There is
                    // no readable-string fallback here, unlike appointments.
                    var recur = task.FRecurring ? string.Format("{0}", task.RecurrencePattern) : "Not set";
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Recurrence, recur, Environment.NewLine);
                }
                else if (item.Header.MessageClass == MessageClass.IPMContact)
                {
                    Contact con = ((item as MessageMailItem).Msg).AsContact();
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Reminder, ((con.ReminderSet) ? con.ReminderTime.ToString() : "Not set"), Environment.NewLine);
                    // Title and company name are joined by ", ". An empty part still leaves the
                    // separator in place.
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Title_Location, con.Title + ", " + con.CompanyName, Environment.NewLine);
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Email_Address, con.Email1Address, Environment.NewLine);
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Work_Phone, con.BusinessTelephoneNumber, Environment.NewLine);
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Work_Phone2, con.Business2TelephoneNumber, Environment.NewLine);
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Work_Fax, con.BusinessFaxNumber, Environment.NewLine);
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Mobile, con.MobileTelephoneNumber, Environment.NewLine);
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Home_Phone, con.HomeTelephoneNumber, Environment.NewLine);
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Home_Phone2, con.Home2TelephoneNumber, Environment.NewLine);
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Other_Phone, con.OtherTelephoneNumber, Environment.NewLine);
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Im, con.InstantMessagingAddress, Environment.NewLine);
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Company, con.CompanyName, Environment.NewLine);
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Work_Address, con.WorkAddress, Environment.NewLine);
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Home_Address, con.HomeAddress, Environment.NewLine);
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Other_Address, con.OtherAddress, Environment.NewLine);
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Birthday, con.BirthdayLocal.ToString(), Environment.NewLine);
                }

                // These lines are written for every item kind, after any type-specific block.
                sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_From, item.Header.From, Environment.NewLine);
                sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_To, item.Header.To, Environment.NewLine);
                // The Cc line is left out entirely when the list is null or empty, unlike the To
                // line, which is always written.
                if (item.Header.CC != null && item.Header.CC.Count > 0)
                {
                    sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Cc, item.Header.CC, Environment.NewLine);
                }
                // Without a submit time the Sent line is still written, with an empty value.
                // Otherwise the time uses the exporter's configured date format.
                sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_SentTime, item.Header.HasSubmitTime ? item.Header.SubmitTime.ToString(this.DateFormat) : string.Empty, Environment.NewLine);
                sb.AppendFormat("{0,20}: {1}{2}", Localizer.MailHeader_Attachments, GetAttachmentsAsText(item), Environment.NewLine);

                var txtBody = string.Empty;

                // The body source is chosen in order. An MHT item is converted from its source
                // file. An HTML body is converted only when no plain-text version exists. In every
                // other case the plain-text body is used as is.
                if (Helper.IsMHT(item))
                {
                    var helper = new HtmlExporterHelper();
                    // For MHT items the header is treated as a MailLink so that its SourcePath can
                    // be read and converted.
                    txtBody = helper.MHT2TXT(((MailLink)item.Header).SourcePath);
                }
                else if (string.IsNullOrEmpty(item.BodyAsPlainText) && item.BodyType == BodyType.Html)
                {
                    var factory = new Factory();
                    // The body string is converted from "html" to "txt" in memory.
                    txtBody = factory.ConvertString(item.Body, "html", "txt");
                }
                else
                {
                    txtBody = item.BodyAsPlainText;
                }

                // Each header line already ends in a newline, so the extra one here leaves a blank
                // line between the headers and the body. A final newline closes the text.
                txtBody = sb.ToString() + Environment.NewLine + txtBody + Environment.NewLine;

                return new TextExportData(txtBody);
            }
            catch (Exception e)
            {
                // The failure is logged here with the original exception before it is wrapped.
                Log.Error("Error exporting item to text.", e);
                // The original exception is kept as the inner exception, so callers see one
                // exception type for any per-item failure.
                throw new ExportItemException("Error exporting item to text.", e);
            }
        }
    }
}
