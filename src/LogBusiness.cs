/*
 * Holds one business log entry and renders it either as a pipe-separated text line or as a
 * parenthesized SQL values tuple.
 */
using System;

public class LogBusiness
{
    public string TransactionId { get; set; }

    public String Content { get; set; }

    public String UserId { get; set; }

    public string Ttid { get; set; }
    public DateTime CreatedDate { get; set; }

    public string AppNamespace { get; set; }

    public string GroupTitle { get; set; }

    public override string ToString()
    {

        return CreatedDate.ToString("yyyy-MM-dd HH:mm:ss.ffff") + "|" + Ttid + "|" + TransactionId + "|" + UserId + "|" + AppNamespace + "|" + GroupTitle + "|" + Content ;
    }

    public string ToSqlValues(string logLevel)
    {

        // Columns run TransactionId, Content, GroupTitle, UserId, Ttid, CreatedDate, AppNamespace,
        // an order unlike ToString's. Single quotes are deleted rather than doubled, so "it's" is
        // stored as "its", and null fields become empty strings.
        return "('" + RemoveQuotes(TransactionId) + "','" + (string.IsNullOrEmpty(Content) ? "" : Content.Replace("'", "")) + "','" + RemoveQuotes(GroupTitle) + "','" + RemoveQuotes(UserId) + "','" + RemoveQuotes(Ttid) + "','" + CreatedDate.ToString("yyyy-MM-dd HH:mm:ss.ffffff") + "','" + RemoveQuotes(AppNamespace) + "')";
    }

    private static string RemoveQuotes(string value)
    {
        return string.IsNullOrEmpty(value) ? "" : value.Replace("'", "");
    }
}
