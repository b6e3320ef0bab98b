/*
 * Builds the calendar items for one Zimbra appointment from its iCal text. ParseMeetingItems asks
 * the SOAP service for the item, and if the response holds any clone element it reads iCal content
 * and attachments from the first MIME part. If there is no clone, or the MIME read fails, it
 * downloads the text directly. ParseRecurr then turns each parsed event into a copy of the source
 * item carrying that event's content.
 */
using Chilkat;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Zimbra;
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using NLog;

internal sealed class ZimbraICalExporter : ZimbraItemExporterBase
{
    private ZimbraService _zimbraService;
    public ZimbraICalExporter(Configuration configuration, ZimbraItem item, UserConfiguration userConfiguration, ZimbraFolder folder, ZimbraRestClient zimbraSoap, ZimbraService zimbraService)
        : base(configuration, item, userConfiguration, folder, zimbraSoap)
    {
        _zimbraService = zimbraService;
    }

    private static Logger _logger = LogManager.GetLogger("ZimbraAppointmentExporter");

    //get recurring element from the soap request object
    public List<ZimbraItem> ParseMeetingItems(ref List<ItemAttachment> attachments)
    {
        string content = null;
        bool hasClone = false;
        try
        {
            //load the soap response in xml
            IEnumerable<XElement> responses = XDocument.Parse(_zimbraService.RequestSoapWithId(ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress), Item.Id)).Descendants(ZimbraFolder.ZimbraXmlNamespace + "clone");
            // Only whether a clone element exists matters, so the loop stops at the first one; a
            // failed SOAP request is logged and treated as having no clone.
            foreach (XElement xItem in responses)
            {
                hasClone = true;
                break;
            }
        }
        catch (Exception e)
        {
            _logger.Warn("Problem getting item {0}. Exception: {1}", _messageId, e.Message);
        }

        //has to read mime
        if(hasClone)
        {
            // Any exception here, including the missing-content one, is caught and logged, leaving
            // content empty so the text download runs next; attachments are set only when the MIME
            // read succeeds.
            try
            {
                //grab the content from the mime
                Mime mime = MimeUtils.GetMimeObject(this.DownloadMimePart(1));
                content = MimeUtils.GetAppointmentContent(mime);
                if (string.IsNullOrEmpty(content))
                {
                    throw new ZimbraExporterException("Appointment is missing iCal data, please check item content!");
                }
                _logger.Debug("iCal:{0}{1}", Environment.NewLine, content);
                attachments = MimeUtils.GetAttachments(mime);
            }
            catch (Exception e)
            {
                _logger.Warn("Problem getting iCalender MIME part {0}. Exception: {1}", _messageId, e.Message);
            }
        }

        //try to grab from soap request
        if(string.IsNullOrEmpty(content))
        {
            try
            {
                content = this.DownloadText(null);
                _logger.Trace("iCal:{0}{1}", Environment.NewLine, content);
            }
            catch (Exception e)
            {
                _logger.Warn(string.Format("ZIMBRA-Problem getting iCalender MIME part {0}. {1}", _messageId, e.Message));
                // A failed text download is rethrown after logging, because no other source
                // remains.
                throw;
            }
        }

        // Reaching here with empty content means both sources gave nothing usable.
        if(string.IsNullOrEmpty(content))
        {
            throw new ZimbraExporterException("Appointment is missing iCal data, please check item content!");
        }
        return ParseRecurr(content);
    }

    private List<ZimbraItem> ParseRecurr(string content)
    {
        ICalParser iCalParser = new ICalParser();
        List<ZimbraItem> zItems = new List<ZimbraItem>();
        List<ICalEvent> iCalEvents = iCalParser.ParseICalEvents(content);
        int idx = 0;
        string uid = string.Empty;
        foreach (ICalEvent iCalEvent in iCalEvents)
        {
            // The first event keeps Item.Id, and idx++ makes later suffixes start at 2: three
            // events give Id, Id-2 and Id-3.
            if (idx++ > 0)
            {
                uid = "-" + idx.ToString();
            }

            // Each copy shares the source item's date, read flag, type, subject, tags and Uid;
            // only Id and Content differ.
            ZimbraItem zItem = new ZimbraItem()
            {
                Date = Item.Date,
                Id = Item.Id + uid,
                IsRead = Item.IsRead,
                MessageType = Item.MessageType,
                Subject = Item.Subject,
                Tags = Item.Tags,
                Uid = Item.Uid,
                Content = iCalEvent.Content
            };
            zItems.Add(zItem);
        }
        return zItems;
    }
}
