/*
 * Builds and drives a modal help screen with two halves: a browsable tree of help-center
 * categories, sections and articles, and a ticket list with a conversation view for reading,
 * replying to or opening support tickets. DisplayHelpCenter starts loading through the zdk object,
 * whose callbacks (PopulateHelpCenterArticles, AddTicketToList) instantiate prefab buttons under
 * the list panels. Four panels share one slot and slide in or out through ChangeToPanel, which
 * compares their places in panelOrder with currentPanel and runs two TweenPanelCR coroutines
 * guarded by the shared canTweenPanels flag. Sending from the ticket view uses isCreatingNewTicket
 * and currentTicketId, set by whichever button opened the view, to choose between creating a
 * ticket and replying.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;

public class ZDKUI : MonoBehaviour {

    [SerializeField]
    UnityZDK zdk;

    [SerializeField]
    Image inputBlocker;

    [SerializeField]
    GameObject helpCenter;
    [SerializeField]
    Button closeBtn;

    // Top-Level Buttons
    [SerializeField]
    Button helpCenterButton;
    [SerializeField]
    Button ticketsButton;
    [SerializeField]
    HCButtonStyle buttonEnabledStyle;
    [SerializeField]
    HCButtonStyle buttonDisabledStyle;

    [Header("Prefabs")]
    [SerializeField]
    GameObject hcButtonPrefab;
    [SerializeField]
    GameObject hcContentPrefab; // Used for HC content - Contains subcategories, sections, and articles
    [SerializeField]
    GameObject hcRulePrefab;
    [SerializeField]
    GameObject ticketButtonPrefab; // to be used in ticket list          

    [Header("Article List")]
    [SerializeField]
    Transform articleListPanel;
    [SerializeField]
    Transform articlesParent;
    [SerializeField]
    bool canCollapseGroups;
    [SerializeField]
    HCButtonStyle categoryStyle;
    [SerializeField]
    HCButtonStyle sectionStyle;
    [SerializeField]
    HCButtonStyle articleStyle;

    [Header("Article View")]
    [SerializeField]
    Transform articleViewPanel;
    [SerializeField]
    Transform articleContent;
    [SerializeField]
    int marginTop;
    [SerializeField]
    int marginSide;
    [SerializeField]
    Text articleTextPrefab;

    [Header("Ticket List")]
    [SerializeField]
    Transform ticketListPanel;
    [SerializeField]
    Transform ticketParent;
    [SerializeField]
    HCButtonStyle ticketStyle;
    [SerializeField]
    Button btnNewTicket;

    [Header("Ticket View")]
    [SerializeField]
    Transform ticketViewPanel;
    [SerializeField]
    Transform ticketContent;
    [SerializeField]
    GameObject ticketComment;
    [SerializeField]
    HCButtonStyle commentUserStyle;
    [SerializeField]
    HCButtonStyle commentSupportStyle;

    [SerializeField]
    InputField ticketInputField;
    [SerializeField]
    Button ticketBackButton;
    [SerializeField]
    Button ticketSendButton;

    /// <summary>
    /// Set false by a running panel tween and back to true when it finishes; any tween that sees it
    /// false after its start exits without moving anything.
    /// </summary>
    bool canTweenPanels = true;
    /// <summary>
    /// True only while the ticket view was opened by the new-ticket button; selects CreateNewTicket
    /// over UpdateTicket on send.
    /// </summary>
    bool isCreatingNewTicket = false;

    /// <summary>
    /// Width of the article list panel, read once in Awake and reused as the slide distance and the
    /// article text width.
    /// </summary>
    float contentWidth;
    string currentTicketId;

    /// <summary>
    /// The panel currently on screen; ChangeToPanel slides it out and compares its index with the
    /// target's to choose a direction.
    /// </summary>
    Transform currentPanel;
    Vector2 offscreenPos;

    List<ZDKCategory> categories;
    List<ZDKSection> sections;
    List<ZDKArticle> articles;

    /// <summary>
    /// Index order here fixes slide direction: moving to a later panel brings it in from the right,
    /// moving to an earlier one brings it in from the left.
    /// </summary>
    List<Transform> panelOrder;

    /// <summary>
    /// Static, so it reflects the last DisplayHelpCenter call across all instances.
    /// </summary>
    public static bool IsDisplayed = false;

    void Awake()
    {
        panelOrder = new List<Transform>() { articleListPanel, articleViewPanel, ticketListPanel, ticketViewPanel };
        // Read in Awake, so the panel's RectTransform must already have its final width here.
        contentWidth = articleListPanel.GetComponent<RectTransform>().rect.width;
        offscreenPos = new Vector2(contentWidth, 0); // Default off to the right

        BindButtons();
    }

    #region Population and Button Functions
    /// <summary>
    /// Help-center data is initialised only once, with PopulateHelpCenterArticles as the callback,
    /// while the ticket list is fetched on every call, whether showing or hiding, and each ticket
    /// it reports goes through AddTicketToList.
    /// </summary>
    public void DisplayHelpCenter(bool show = true)
    {
        if (!zdk.HelpCenter.Initialized)
        {
            zdk.HelpCenter.Init(PopulateHelpCenterArticles);
        }

        zdk.FetchTicketList(AddTicketToList);
        // Snaps panels into place without tweening, so the screen always opens on the article
        // list.
        SetDefaultLayout();
        inputBlocker.gameObject.SetActive(show);
        helpCenter.SetActive(show);

        IsDisplayed = show;
    }

    /// <summary>
    /// Expects at least one comment on the ticket; the first comment's body becomes the button
    /// label.
    /// </summary>
    void AddTicketToList(ZDKTicket ticket)
    {
        GameObject newTicketBtn = Instantiate(ticketButtonPrefab, ticketParent);

        // Caps the label at 30 characters: a 45-character body gives length 30, a 12-character
        // body stays 12.
        int length = (ticket.comments[0].body.Length >= 30) ? 30 : ticket.comments[0].body.Length;
        string ticketBody = ticket.comments[0].body.Substring(0, length);
        ResetScaleAndName(newTicketBtn, "Btn - " + ticketBody);
        ApplyButtonStyleAndName(newTicketBtn, ticketBody, "ticket");

        Text dateText = newTicketBtn.transform.Find("Date").GetComponent<Text>();
        // The cast drops the fractional hours, so 0.6 hours shows "<1 hr", 1.9 shows "1 hr" and
        // 26.4 shows "26 hrs".
        int timeSinceUpdate = (int)(System.DateTime.Now - ticket.dateUpdated).TotalHours;
        if (timeSinceUpdate == 0)
        {
            dateText.text = "<1 hr";
        }
        else if (timeSinceUpdate == 1)
        {
            dateText.text = "1 hr";
        }
        else
        {
            dateText.text = timeSinceUpdate.ToString() + " hrs";
        }

        newTicketBtn.GetComponent<Button>().onClick.AddListener(() =>
        {
            ShowTicketView(ticket);
            // Marks the view as a reply, so sending later calls UpdateTicket with this ticket's
            // id.
            isCreatingNewTicket = false;
        });
    }

    void ShowTicketView(ZDKTicket ticket)
    {
        LoadTicketComments(ticket);
        ChangeToPanel(ticketViewPanel);
        // Stored for OnTicketSendButtonClicked, which sends replies to this id.
        currentTicketId = ticket.id;
    }

    void LoadTicketComments(ZDKTicket ticket)
    {
        // Destroy old comments
        foreach (Transform child in ticketContent) // Works like a foreach that contains all of the direct children.
        {
            // Destroy is deferred by Unity until the end of the frame, which the layout coroutine
            // below waits past before rebuilding.
            Destroy(child.gameObject);
        }

        // Populate new comments
        for (int i = 0; i < ticket.comments.Count; i++)
        {
            GameObject newComment = Instantiate(ticketComment, ticketContent);
            // Any comment whose author differs from the signed-in user is treated as support:
            // support colour, left alignment and a visible "Support" label; the user's own
            // comments are right-aligned with the author label hidden.
            newComment.GetComponent<Image>().color = (ticket.comments[i].author_id != zdk.UserZendeskId) ? commentSupportStyle.bgColor : commentUserStyle.bgColor;
            ResetScaleAndName(newComment, "Ticket Message " + i);

            Text author = newComment.transform.Find("Lbl - Author").GetComponent<Text>();

            if (ticket.comments[i].author_id != zdk.UserZendeskId)
            {
                author.text = "Support";
                author.alignment = (ticket.comments[i].author_id != zdk.UserZendeskId) ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight;
            }
            else
            {
                author.gameObject.SetActive(false);
            }

            Text comment = newComment.transform.Find("Lbl - Comment").GetComponent<Text>();
            comment.text = ticket.comments[i].body;
            comment.alignment = (ticket.comments[i].author_id != zdk.UserZendeskId) ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight;
        }

        StartCoroutine(RepositionContentAfterPopulation(ticketContent));
    }

    public void OnTicketBackButonClicked()
    {
        ChangeToPanel(ticketListPanel);
    }

    public void OnTicketSendButtonClicked()
    {
        // Empty input sends nothing and leaves the controls enabled.
        if (ticketInputField.text.Length == 0)
        {
            return;
        }

        if (isCreatingNewTicket)
        {
            zdk.CreateNewTicket(subject: "Mobile App Ticket",
                                description: ticketInputField.text,
                                onComplete: (bool success) => OnTicketSendComplete(success));
        }
        else
        {
            zdk.UpdateTicket(ticketId: currentTicketId,
                              body: ticketInputField.text,
                              onComplete: (bool success) => OnTicketSendComplete(success));
        }

        // Input and send stay disabled until OnTicketSendComplete runs, which blocks duplicate
        // sends while a request is pending.
        ticketInputField.enabled = false;
        ticketSendButton.enabled = false;
    }

    /// <summary>
    /// On failure the typed text is kept and the controls re-enabled so the user can retry; on
    /// success ReactivateInputField clears it and returns to the list.
    /// </summary>
    void OnTicketSendComplete(bool success)
    {
        if (success)
        {
            ReactivateInputField();
            return;
        }
        ticketInputField.enabled = true;
        ticketSendButton.enabled = true;
    }

    void ReactivateInputField()
    {
        ticketInputField.text = string.Empty;
        ticketInputField.enabled = true;
        ticketSendButton.enabled = true;
        ChangeToPanel(ticketListPanel);

        // A new ticket needs a fresh list, so existing buttons are destroyed and refetched; a
        // reply passes no callback, so no buttons are added here.
        if (isCreatingNewTicket)
        {
            foreach (Transform child in ticketParent) // Delete old tickets
            {
                Destroy(child.gameObject);
            }
            zdk.FetchTicketList(AddTicketToList);
        }
        else
        {
            zdk.FetchTicketList(null);
        }
    }

    /// <summary>
    /// Builds a three-level tree: each category gets a button, a rule and a content container, and
    /// its sections and their articles are nested inside that container the same way.
    /// </summary>
    void PopulateHelpCenterArticles()
    {
        categories = zdk.HelpCenter.GetCategories();
        sections = zdk.HelpCenter.GetSections();
        articles = zdk.HelpCenter.GetArticles();

        for (int i = 0; i < categories.Count; i++)
        {
            // First, create a button for the category
            GameObject newCatBtn = Instantiate(hcButtonPrefab, articlesParent);
            ResetScaleAndName(newCatBtn, "Btn - " + categories[i].name);
            ApplyButtonStyleAndName(newCatBtn, categories[i].name, "cat");

            // Now create a rule that goes underneath the category button
            GameObject newCatRule = Instantiate(hcRulePrefab, articlesParent);
            newCatRule.GetComponent<Image>().color = categoryStyle.ruleColor;
            ResetScaleAndName(newCatRule, "Rule");

            // Create a content object
            GameObject newCatContent = Instantiate(hcContentPrefab, articlesParent);
            ResetScaleAndName(newCatContent, "Content - " + categories[i].name);

            // If we want to enable the ability to collapse the groups of articles, activate this button
            if (canCollapseGroups)
            {
                newCatBtn.GetComponent<Button>().onClick.AddListener(() => newCatContent.SetActive(!newCatContent.activeSelf));
            }

            // Populate that category's content group with its sections
            PopulateSectionsForCategory(categories[i].id, newCatContent.transform);
        }

        StartCoroutine(RepositionContentAfterPopulation(articlesParent));
    }

    void PopulateSectionsForCategory(string categoryId, Transform parent)
    {
        // Scans the whole section list for each category, so the work grows with categories times
        // sections.
        for (int i = 0; i < sections.Count; i++)
        {
            if (sections[i].categoryId == categoryId)
            {
                // Create a button for the section
                GameObject newSecBtn = Instantiate(hcButtonPrefab, parent);
                ResetScaleAndName(newSecBtn, "Btn - " + sections[i].name);
                ApplyButtonStyleAndName(newSecBtn, sections[i].name, "sec");

                // Create a rule that goes underneath the section button
                GameObject newSecRule = Instantiate(hcRulePrefab, parent);
                newSecRule.GetComponent<Image>().color = sectionStyle.ruleColor;
                ResetScaleAndName(newSecRule, "Rule");

                // Create a content object
                GameObject newSecContent = Instantiate(hcContentPrefab, parent);
                ResetScaleAndName(newSecContent, "Content - " + sections[i].name);

                // If we want to enable the ability to collapse the groups of articles, activate this button
                if (canCollapseGroups)
                {
                    newSecBtn.GetComponent<Button>().onClick.AddListener(() => newSecContent.SetActive(!newSecContent.activeSelf));
                }

                // Articles go into this section's content container, not into articlesParent.
                PopulateArticlesForSection(sections[i].id, newSecContent.transform);
            }
        }
    }

    void PopulateArticlesForSection(string sectionId, Transform parent)
    {
        for (int i = 0; i < articles.Count; i++)
        {
            if (articles[i].sectionId == sectionId)
            {
                // Create a button for the article
                GameObject newArtBtn = Instantiate(hcButtonPrefab, parent);
                ResetScaleAndName(newArtBtn, "Btn - " + articles[i].articleTitle);
                // The object is named from articleTitle while the visible label uses articleName.
                ApplyButtonStyleAndName(newArtBtn, articles[i].articleName, "art");

                // Create a rule that goes underneath the button
                GameObject newArtRule = Instantiate(hcRulePrefab, parent);
                newArtRule.GetComponent<Image>().color = articleStyle.ruleColor;
                ResetScaleAndName(newArtRule, "Rule");

                // Create a content object
                GameObject newArtContent = Instantiate(hcContentPrefab, parent);
                ResetScaleAndName(newArtContent, "Content - " + articles[i].articleTitle);

                // Copies the loop variable because the lambda captures the variable itself;
                // capturing i directly would read articles.Count at click time and index past the
                // end.
                int index = i;
                newArtBtn.GetComponent<Button>().onClick.AddListener(() =>
                {
                    ParseArticleContent(articles[index]);
                    ChangeToPanel(articleViewPanel);
                });
            }
        }
    }

    void ParseArticleContent(ZDKArticle article)
    {
        // Delete all of the old content
        foreach (Transform child in articleContent) // Works like a foreach that contains all of the direct children.
        {
            Destroy(child.gameObject);
        }

        // Both title and body start at this Y; the vertical layout group on articleContent then
        // stacks them.
        float currentPosY = -marginTop;

        // Add the article title
        Text titleObj = Instantiate(articleTextPrefab, articleContent);
        titleObj.transform.localScale = Vector2.one;
        // Width is contentWidth minus both side margins, e.g. 1080 - 2 * 40 = 1000; height 0
        // leaves sizing to the text and layout.
        titleObj.GetComponent<RectTransform>().sizeDelta = new Vector2(contentWidth - (marginSide * 2), 0);
        titleObj.GetComponent<RectTransform>().localPosition = new Vector2(marginSide, currentPosY);
        titleObj.text = article.articleTitle;
        titleObj.fontSize = 56;

        string currentContent = article.articleBody;
        // Paragraph ends and list items become newlines and dashes, while line breaks and the
        // escaped angle brackets become placeholder words so the tag-stripping regex below cannot
        // touch them.
        currentContent = currentContent.Replace("<p>", string.Empty).Replace("</p>", "\n").
                                Replace("<br />", "LINEBREAK").Replace("<ol>", string.Empty).Replace("</ol>", string.Empty).
                                Replace("<ul>", string.Empty).Replace("</ul>", string.Empty).Replace("<li>", "- ").
                                Replace("</li>", string.Empty).Replace("<u>", string.Empty).Replace("</u>", string.Empty).
                                Replace("&gt;", "GREATERTHAN").Replace("&lt;", "LESSTHAN").
                                Replace("<em>", string.Empty).Replace("</em>", string.Empty);

        currentContent = StripTagsRegex(currentContent);
        // Placeholders are restored only after stripping, so "&lt;b&gt;" in the body ends up as
        // literal "<b>" text instead of being removed as a tag.
        currentContent = currentContent.Replace("LINEBREAK", "\n").Replace("GREATERTHAN", ">").Replace("LESSTHAN", "<");

        Text newText = CreateArticleTextBlock(currentContent, currentPosY);

        StartCoroutine(RepositionContentAfterPopulation(articleContent));
    }

    string StripTagsRegex(string source)
    {
        // Lazy match removes each tag separately, so "<a href=x>Link</a>" becomes "Link"; without
        // a single-line option "." does not match newlines, so a tag split across lines is kept.
        return Regex.Replace(source, "<.*?>", string.Empty);
    }

    Text CreateArticleTextBlock(string text, float currentPosY)
    {
        Text newArticle = Instantiate(articleTextPrefab, articleContent);
        newArticle.transform.localScale = Vector2.one;

        // This will create a new text chunk, positioned at the end of the last chunk, and sized to fit the text
        newArticle.GetComponent<RectTransform>().localPosition = new Vector2(marginSide, currentPosY);
        newArticle.GetComponent<RectTransform>().sizeDelta = new Vector2(contentWidth - (marginSide * 2), 0);

        newArticle.text = text;
        newArticle.fontSize = 42;

        return newArticle;
    }

    /// <summary>
    /// Expects contentParent to carry a VerticalLayoutGroup; the disable, wait, enable sequence
    /// makes the group lay out again after children have taken their new sizes.
    /// </summary>
    IEnumerator RepositionContentAfterPopulation(Transform contentParent)
    {
        // Wait for the next frame so that all of the content has updated their sizes
        yield return null;

        // To adjust the content position, disable and then re-enable the Vertical Layout Group
        VerticalLayoutGroup layoutControl = contentParent.GetComponent<VerticalLayoutGroup>();

        layoutControl.enabled = false;
        yield return null;
        layoutControl.enabled = true;
    }

    public void OnArticleBackButtonClicked()
    {
        ChangeToPanel(articleListPanel);
    }

    void ResetScaleAndName(GameObject target, string name)
    {
        target.transform.localScale = Vector3.one;
        target.name = name;
    }
    #endregion

    #region Other Button Functions
    void Update()
    {
        // Unity also reports the Android back button as Escape, so it closes the screen too.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            DisplayHelpCenter(false);
        }
    }

    void BindButtons()
    {
        closeBtn.onClick.AddListener(() => DisplayHelpCenter(false));

        helpCenterButton.onClick.AddListener(() =>
        {
            // Acts only from the ticket panels, so pressing it while an article panel is showing
            // does nothing.
            if (currentPanel != articleListPanel && currentPanel != articleViewPanel)
            {
                ToggleButtonState(helpCenterButton, false);
                ToggleButtonState(ticketsButton, true);

                ChangeToPanel(articleListPanel);
            }
        });

        // Leaves the panels as they are and passes "emailSupport" to Deeplinks.Process.
        ticketsButton.onClick.AddListener(() => Sony.Deeplinks.Process("emailSupport"));

        btnNewTicket.onClick.AddListener(() =>
        {
            // Clears the previous conversation so the view opens empty for a new ticket.
            foreach (Transform child in ticketContent) // Delete old comments
            {
                Destroy(child.gameObject);
            }

            ChangeToPanel(ticketViewPanel);
            isCreatingNewTicket = true;
        });
    }

    void ToggleButtonState(Button button, bool enabled)
    {
        // Disabling the Button component stops clicks while the child text restyles to the
        // matching state.
        button.enabled = enabled;
        Text btnText = button.GetComponentInChildren<Text>();
        btnText.fontSize = (enabled) ? buttonEnabledStyle.textSize : buttonDisabledStyle.textSize;
        btnText.color = (enabled) ? buttonEnabledStyle.textColor : buttonDisabledStyle.textColor;
    }

    void SetDefaultLayout()
    {
        currentPanel = articleListPanel;
        articleListPanel.localPosition = Vector2.zero;
        articleViewPanel.localPosition = offscreenPos;
        ticketListPanel.localPosition = offscreenPos;
        ticketViewPanel.localPosition = offscreenPos;

        ToggleButtonState(helpCenterButton, false);
        ToggleButtonState(ticketsButton, true);
    }

    /// <summary>
    /// "sec", "art" and "ticket" pick their own styles; "cat" and any other string fall back to
    /// categoryStyle. The prefab must have a child named "Lbl" with a Text component.
    /// </summary>
    void ApplyButtonStyleAndName(GameObject go, string name, string type)
    {

        HCButtonStyle btnStyle = categoryStyle;
        if (type == "sec")
        {
            btnStyle = sectionStyle;
        }
        else if (type == "art")
        {
            btnStyle = articleStyle;
        }
        else if (type == "ticket")
        {
            btnStyle = ticketStyle;
        }

        go.GetComponent<Image>().color = btnStyle.bgColor;
        Text newBtnChild = go.transform.Find("Lbl").GetComponent<Text>();
        newBtnChild.color = btnStyle.textColor;
        newBtnChild.fontSize = btnStyle.textSize;
        newBtnChild.text = name;
    }
    #endregion

    #region Panel Transition Functions
    void ChangeToPanel(Transform panel)
    {
        // Example: from ticketViewPanel (index 3) to ticketListPanel (index 2) the target enters
        // from the left and the current panel leaves to the right; any other case slides the
        // target in from the right.
        int dir = (panelOrder.IndexOf(panel) < panelOrder.IndexOf(currentPanel)) ? 0 : 1;
        bool isFromLeft = dir == 0;

        StartCoroutine(TweenPanelCR(panel: panel,
        startPos: isFromLeft ? -offscreenPos : offscreenPos,
        endPos: Vector2.zero));

        StartCoroutine(TweenPanelCR(panel: currentPanel,
        startPos: Vector2.zero,
        endPos: isFromLeft ? offscreenPos : -offscreenPos));
    }

    /// <summary>
    /// Both tweens from one ChangeToPanel check the flag in the same frame before either clears it,
    /// so the pair runs together while a later call during the slide is skipped.
    /// </summary>
    IEnumerator TweenPanelCR(Transform panel, Vector2 startPos, Vector2 endPos)
    {
        // Skip if a transition is already running
        if (!canTweenPanels)
        {
            yield break;
        }
        yield return null;
        canTweenPanels = false;

        panel.localPosition = startPos;
        while (Mathf.Abs(panel.localPosition.x - endPos.x) > 0.1f)
        {
            // Lerping from the current position each frame eases out; the loop stops once x is
            // within 0.1 of the target, so the panel rests close to but not exactly on endPos.
            panel.localPosition = Vector2.Lerp(panel.localPosition, endPos, Time.deltaTime * 10);
            yield return null;
        }

        // Only the incoming tween ends at zero, so only it updates currentPanel.
        if (endPos == Vector2.zero)
        {
            currentPanel = panel;
        }

        canTweenPanels = true;
    }
    #endregion
}

/// <summary>
/// Serializable so each style can be edited as a block in the inspector; ruleColor tints the rule
/// images and bgColor fills buttons and ticket comment backgrounds.
/// </summary>
[System.Serializable]
public class HCButtonStyle
{
    public Color bgColor;
    public Color ruleColor;
    public Color textColor;
    public int textSize;
}
