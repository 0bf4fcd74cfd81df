/*
 * Shows one search site in a list and reports taps on it. Set stores the index and data, then
 * shows either the Google block or the domain block. The select and delete handlers pass the
 * stored index and data to their callbacks.
 */
using UnityEngine;

public class CellSearchSite : MonoBehaviour
{
	public GameObject		objectGoogle;
	public GameObject		objectDomain;
	public UISprite			spriteGoogle;
	public UISprite			spriteDomain;
	public UISprite			spriteRecommend;
	public UILabel			labelTitle;
	public UILabel			labelDomain;
	public UILabel			labelDownloadCount;
	public UIButton			buttonDelete;
	private SearchSiteData	searchSiteData;
	private int				index = -1;

	public delegate void OnCallbackItem(int index, SearchSiteData searchSiteData);
	public OnCallbackItem	onSelectedItem;
	public OnCallbackItem	onRemoveItem;

	// Use this for initialization
	protected void Start ()
	{
	}

	public void Set(int index, SearchSiteData searchSiteData)
	{
		this.index = index;
		this.searchSiteData = searchSiteData;

		if(TypeSearchSite.Google == searchSiteData.typeSearchSite)
		{
			objectGoogle.gameObject.SetActive(true);
			objectDomain.gameObject.SetActive(false);
		}
		else if(TypeSearchSite.Domain == searchSiteData.typeSearchSite)
		{
			objectGoogle.gameObject.SetActive(false);
			objectDomain.gameObject.SetActive(true);

			// Sites recommended by the server show the recommend sprite and have no delete button.
			if(false == this.searchSiteData.isSeverRecommendURL)
			{
				spriteDomain.gameObject.SetActive(true);
				spriteRecommend.gameObject.SetActive(false);
				buttonDelete.gameObject.SetActive(true);
			}
			else
			{
				spriteDomain.gameObject.SetActive(false);
				spriteRecommend.gameObject.SetActive(true);
				buttonDelete.gameObject.SetActive(false);
			}


			// Title, domain and download count are filled only for domain sites, and the count
			// adds local and server downloads.
			labelTitle.text = index.ToString() + ". " + searchSiteData.title;
			labelDomain.text = searchSiteData.domain;

			long downloadCount = searchSiteData.downloadCount + searchSiteData.serverDownloadCount; 
			labelDownloadCount.text =  Localization.Get("Download") + " : " + downloadCount;
		}
	}

	public void OnClickCell()
	{
		if(null != onSelectedItem)
		{
			onSelectedItem.Invoke(index, searchSiteData);
		}
	}
	
	public void OnClickDelete()
	{
		if(null != onRemoveItem)
		{
			onRemoveItem.Invoke(index, searchSiteData);
		}
	}
}
