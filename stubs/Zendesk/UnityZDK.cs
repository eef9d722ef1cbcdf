// Stand-in for the Zendesk Unity SDK (UnityZDK, its HelpCenter, ZDKTicket, ZDKArticle, ZDKCategory, ZDKSection): no Zendesk
// service; tickets are kept in the stand-in (created, replied to, listed); the help center's categories, sections and articles
// are read from a JSON file {"categories": [...], "sections": [...], "articles": [...]}: the file named by the setting
// LANNODEX_ZENDESK_HELP_CENTER, else the example HelpCenter.json beside this file. Answers come the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

public class ZDKCategory
{
    public string id;
    public string name;
}

public class ZDKSection
{
    public string id;
    public string categoryId;
    public string name;
}

public class ZDKArticle
{
    public string sectionId;
    public string articleName;
    public string articleTitle;
    public string articleBody;
}

public class ZDKComment
{
    public long author_id;
    public string body;
}

public class ZDKTicket
{
    public string id;
    public DateTime dateUpdated;
    public List<ZDKComment> comments = new List<ZDKComment>();
}

public class ZDKHelpCenter
{
    [JsonProperty] List<ZDKCategory> categories = new List<ZDKCategory>();
    [JsonProperty] List<ZDKSection> sections = new List<ZDKSection>();
    [JsonProperty] List<ZDKArticle> articles = new List<ZDKArticle>();

    public bool Initialized { get; private set; }

    public void Init(Action onComplete)
    {
        StandIn.Later.Call(() =>
        {
            string path = StandIn.Host.Setting("LANNODEX_ZENDESK_HELP_CENTER");
            JsonConvert.PopulateObject(File.ReadAllText(string.IsNullOrEmpty(path) ? Path.Combine(AppContext.BaseDirectory, "Zendesk", "HelpCenter.json") : path), this);
            Initialized = true;
            onComplete?.Invoke();
        });
    }

    public List<ZDKCategory> GetCategories() { return categories; }
    public List<ZDKSection> GetSections() { return sections; }
    public List<ZDKArticle> GetArticles() { return articles; }
}

public class UnityZDK : MonoBehaviour
{
    static readonly List<ZDKTicket> s_tickets = new List<ZDKTicket>();

    readonly ZDKHelpCenter m_helpCenter = new ZDKHelpCenter();

    static UnityZDK()
    {
        StandIn.Host.OnReset += () => s_tickets.Clear();
    }

    public ZDKHelpCenter HelpCenter { get { return m_helpCenter; } }

    // The test user's Zendesk id (comments by anyone else show as support's).
    public long UserZendeskId { get { return 1; } }

    // Calls onTicket for each kept ticket.
    public void FetchTicketList(Action<ZDKTicket> onTicket)
    {
        StandIn.Later.Call(() =>
        {
            if (onTicket != null)
            {
                foreach (ZDKTicket ticket in s_tickets.ToArray())
                {
                    onTicket(ticket);
                }
            }
        });
    }

    public void CreateNewTicket(string subject, string description, Action<bool> onComplete)
    {
        StandIn.Later.Call(() =>
        {
            ZDKTicket ticket = new ZDKTicket { id = (s_tickets.Count + 1).ToString(), dateUpdated = DateTime.Now };
            ticket.comments.Add(new ZDKComment { author_id = UserZendeskId, body = description });
            s_tickets.Add(ticket);
            StandIn.Host.WriteLog("[Zendesk] ticket " + ticket.id + " created: " + subject);
            onComplete?.Invoke(true);
        });
    }

    public void UpdateTicket(string ticketId, string body, Action<bool> onComplete)
    {
        StandIn.Later.Call(() =>
        {
            ZDKTicket ticket = s_tickets.Find(t => t.id == ticketId);
            if (ticket != null)
            {
                ticket.comments.Add(new ZDKComment { author_id = UserZendeskId, body = body });
                ticket.dateUpdated = DateTime.Now;
                StandIn.Host.WriteLog("[Zendesk] ticket " + ticketId + " updated");
            }
            onComplete?.Invoke(ticket != null);
        });
    }
}
