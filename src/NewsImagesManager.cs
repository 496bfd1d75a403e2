/*
 * Shows a rotating news carousel built from a remote text list. On Start a coroutine downloads the
 * list and splits each line on "[]" into an image URL, a link and a caption. It then downloads
 * each image in turn, wraps it in a sprite, and shows entry 0 once all are loaded. While timing is
 * on, Update advances to the next entry every autoResumeTime seconds. Manual next or previous
 * calls go through UpdateNewsText, which resets that countdown.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class NewsImagesManager : MonoBehaviour 
{

    /// <summary>
    /// One parsed list line: the downloaded sprite, the link opened by OnNewsButton, and the
    /// caption text.
    /// </summary>
    public class NewsImageData
    {
        public string URL;
        public Sprite sprite;
        public string text;
    }

	public Image activeNewsImage;
	public Text activeNewsText;
    public List<NewsImageData> newsEntries;

    /// <summary>
    /// Index into newsEntries of the entry on screen; the select methods wrap it at both ends.
    /// </summary>
    public int currentNewsItem;

	/// <summary>
	/// Seconds since the last change of entry; UpdateNewsText zeroes it, so a manual change
	/// restarts the countdown.
	/// </summary>
	private float autoResumeTimer;
	public float autoResumeTime = 7;
	public bool timing = true;

    // Use this for initialization
    void Start () 
	{
		StartCoroutine(GetAndSetNewsImages());
	}

	void Update()
	{
		if (timing)
		{
			autoResumeTimer += Time.deltaTime;
			if (autoResumeTimer > autoResumeTime)
			{
				SelectNextNewsItem();
				autoResumeTimer = 0;
			}
		}
	}
	
	public void SelectNextNewsItem()
	{
		currentNewsItem ++;

        if (currentNewsItem >= newsEntries.Count)
        {
            currentNewsItem = 0;
        }

		UpdateNewsText();
	}
	
	public void SelectPreviousNewsItem()
	{
		currentNewsItem --;

        // On an empty list this becomes -1, which is harmless because UpdateNewsText returns
        // before indexing.
        if (currentNewsItem < 0)
        {
            currentNewsItem = newsEntries.Count - 1;
        }

        UpdateNewsText();
	}
	
	void UpdateNewsText()
	{
		// Guards against next, previous or timer calls firing before the download finishes, or
		// when no line parsed.
		if (newsEntries.Count < 1)
        {
            Debug.Log("No news to display");
			return;
        }

        activeNewsImage.sprite = newsEntries[currentNewsItem].sprite;
        activeNewsText.text = newsEntries[currentNewsItem].text;
		autoResumeTimer = 0;
	}
	
	public void ToggleTimer(bool enable)
	{
		timing = enable;
	}

	public void OnNewsButton()
	{
        // The index may still be out of range while the list is loading, so clicks are ignored
        // then.
        if (currentNewsItem < 0 || currentNewsItem >= newsEntries.Count)
        {
            return;
        }

        Uri link;
        // Only absolute http or https links are opened, after trimming whitespace such as a
        // trailing line break.
        if (Uri.TryCreate(newsEntries[currentNewsItem].URL.Trim(), UriKind.Absolute, out link)
            && (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps))
        {
            Application.OpenURL(link.AbsoluteUri);
        }
        else
        {
            Debug.Log("News entry link is not a web address");
        }
	}

	IEnumerator GetAndSetNewsImages()
    {
        // Replaced at the start, so the carousel is empty until every image has been fetched.
        newsEntries = new List<NewsImageData>();

        WWW newsListWWW = new WWW("http://patch.news-host.example/LauncherNews.txt");
    
        if (newsListWWW == null)
        {
            yield break;
        }


        yield return newsListWWW;

        // Splits on the newline character; a carriage return before it, if present, stays at the
        // end of the caption field.
        var newsLines = newsListWWW.text.Split("\n"[0]);

       

        for (int i = 0; i < newsLines.Length; i++)
        {
            var entryInfos = newsLines[i].Split(new string[] { "[]" }, StringSplitOptions.None);

            // Lines with fewer than three fields, such as blank lines, are skipped; fields past
            // the third are ignored.
            if (entryInfos.Length < 3)
            {
                continue;
            }

            NewsImageData newNewsEntry = new NewsImageData();

            WWW www = new WWW(entryInfos[0]);


            if (newsListWWW == null)
            {
                yield break;
            }

            yield return www;

            // Images load one after another, since each download is awaited before the next line
            // is read.
            Texture2D texture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);

            www.LoadImageIntoTexture(texture);

            Rect rec = new Rect(0, 0, texture.width, texture.height);

            // Covers the whole texture, with a centre pivot and 100 pixels per world unit.
            newNewsEntry.sprite = Sprite.Create(texture, rec, new Vector2(0.5f, 0.5f), 100);
            www.Dispose();
            www = null;
            newNewsEntry.URL = entryInfos[1];
            newNewsEntry.text = entryInfos[2];

            newsEntries.Add(newNewsEntry);
        }

        currentNewsItem = 0;

        UpdateNewsText();

        newsListWWW.Dispose();
        newsListWWW = null;

      
    }
}
