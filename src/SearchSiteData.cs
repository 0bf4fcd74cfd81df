/*
 * Describes one entry in the search site list: its type, title, domain text and download counts.
 * One constructor builds a server-recommended entry from a URL. The other builds a plain entry
 * from given fields.
 */
using System;

/// 
/// SearchSiteData Data struct of TunesPiano.
/// 
[Serializable]
public class SearchSiteData
{
    public TypeSearchSite typeSearchSite;

    public bool isSeverRecommendURL;
    public string title;
    public string domain;
    public int downloadCount;

    public int serverDownloadCount;

    public SearchSiteData()
    {
    }

    public SearchSiteData(TypeSearchSite typeSearchSite, string url, int serverDownloadCount)
    {
        isSeverRecommendURL = true;
        this.typeSearchSite = typeSearchSite;
        // In this form, domain holds the full URL text.
        this.domain = url;
        this.serverDownloadCount = serverDownloadCount;

        try
        {
            Uri uri = new Uri(url);
            // The title is the URL's authority, meaning the host plus any explicit port. An
            // unparseable URL is caught and leaves title null.
            title = uri.Authority;
        }
        catch(UriFormatException)
        {

        }
    }

    public SearchSiteData(TypeSearchSite typeSearchSite, string title, string domain, int downloadCount)
    {
        this.typeSearchSite = typeSearchSite;
        this.title = title;
        this.domain = domain;
        this.downloadCount = downloadCount;
    }
}
