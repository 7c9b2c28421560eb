/*
 * Runs a chat game in which the player answers prompts with response buttons. Conversations are
 * loaded from the JSON files in a chapter folder and shown as message bubbles. _Ready loads
 * chapter one and wires the buttons. StartGame then calls StartNewInteraction, which draws and
 * removes a conversation and hands it to ProcessInteraction to show the prompt and fill the
 * buttons. A click goes through ProcessResponse, which either follows a continue id into a
 * follow-up or scores the finished chain and draws the next one. Once both pools are empty,
 * SwitchToRoundInfoUI shows the percentage score and any incidents, and ProceedToChapter2 resets
 * every counter and loads the chapter-two folder.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

public partial class TopUI : Control
{
    /// <summary>
    /// LoadConversationsJson joins these folders directly to bare file names, so each folder path
    /// must end with a slash.
    /// </summary>
    string chapterOneInteractions = "res://chapter_1_interactions/";
    string chapterTwoInteractions = "res://chapter_2_interactions/";
    AspectRatioContainer introUI;
    AspectRatioContainer mainGameUI;
    MarginContainer messageUI;
    VBoxContainer screenInfoUI;
    VBoxContainer messageInterface;
    ScrollContainer scroller;
    /// <summary>
    /// UpdateButtons fills buttons by response index, so there must be at least as many buttons as
    /// the largest response list; spare buttons keep blank text and their clicks are ignored.
    /// </summary>
    [Export] Button[] responseButtons;
    [Export] Button startButton;
    [Export] Button continueToChapter2Button;
    [Export] TextureButton toggleMusicButton;
    [Export] TextureRect introInfoTextureRect; 
    Label scoreLabel;
    Label incidentsLabel;
    AudioStreamPlayer audioStreamPlayer;
    PackedScene messagePreload = GD.Load<PackedScene>("res://message.tscn");
    public List<Interaction> harmlessInteractions = new List<Interaction>();
    public List<Interaction> impactfulInteractions = new List<Interaction>();
    /// <summary>
    /// Follow-up conversations are keyed by their JSON id; a duplicate id makes Dictionary.Add
    /// throw while loading.
    /// </summary>
    public Dictionary<string, Interaction> continuingInteractionsById = new Dictionary<string, Interaction>();
    public int harmlessUntilImpactful = 1;
    public int onWhichImpactful = 0;

    const int LAST_CHAPTER = 2;

    /// <summary>
    /// Only the first interaction of a chain sets this type, so its follow-ups are scored as the
    /// opening conversation's type.
    /// </summary>
    private ConversationType currentInteractionType = ConversationType.NONE;
    private string currentHarmfulImpact = "";
    private List<ResponseType> responsesChosen = new List<ResponseType>();
    /// <summary>
    /// Forces the opening conversation of a chapter to be harmless whenever any harmless one is
    /// left.
    /// </summary>
    private bool isFirstInteraction = true;

    /// <summary>
    /// Numerator and denominator of the chapter's percentage; each harmless chain adds 3 to the
    /// possible total.
    /// </summary>
    private int thisRoundScore = 0;
    private int thisRoundScorePossible = 0;
    private int majorIncidents = 0;
    /// <summary>
    /// Holds the last summary percentage; ProceedToChapter2 compares it with 70.
    /// </summary>
    private int saveChapter1Score;
    private List<string> majorIncidentsDesc = new List<string>();
    private Interaction currentInteraction;
    private Random random = new Random();

    private int currentChapter = 1;



    /// <summary>
    /// The node paths must match the scene tree. Chapter-one data is loaded here, so it is ready
    /// before the start button can call StartGame.
    /// </summary>
    public override void _Ready()
	{
        introUI = GetNode<AspectRatioContainer>("IntroUI");
        mainGameUI = GetNode<AspectRatioContainer>("MainGameUI");
        messageUI = GetNode<MarginContainer>("MainGameUI/Control/PanelContainer/MarginContainer");
        messageInterface = GetNode<VBoxContainer>("MainGameUI/Control/PanelContainer/MarginContainer/VBoxContainer/Chat/MarginContainer/ScrollContainer/VBoxContainer");
        scroller = GetNode<ScrollContainer>("MainGameUI/Control/PanelContainer/MarginContainer/VBoxContainer/Chat/MarginContainer/ScrollContainer");
        screenInfoUI = GetNode<VBoxContainer>("MainGameUI/Control/PanelContainer/ScreenInfo");
        scoreLabel = GetNode<Label>("MainGameUI/Control/PanelContainer/ScreenInfo/ScoreLabel");
        incidentsLabel = GetNode<Label>("MainGameUI/Control/PanelContainer/ScreenInfo/IncidentsLabel");
        audioStreamPlayer = GetNode<AudioStreamPlayer>("AudioStreamPlayer");

        introUI.Show();
        mainGameUI.Hide();
        screenInfoUI.Hide();

        LoadConversationsJson(chapterOneInteractions);
        Message.LoadTextures();

        startButton.Pressed += StartGame;

        //dynamically wire responses buttons
        for (int i = 0; i < responseButtons.Count(); i++)
        {
            // Copies i so each lambda captures its own index; capturing the loop variable would
            // give every handler the final value.
            int index = i;
            responseButtons[index].Pressed += () => ResponseButtonClicked(index);
        }

        //connect the Continue to Ch2 button on SummaryInfoUI
        continueToChapter2Button.Pressed += () => ProceedToChapter2();

        toggleMusicButton.Toggled += OnMuteToggled;
    }
   


    private void OnMuteToggled(bool muted)
    {
        // -80 dB is used as silence, and 0 dB restores normal volume.
        audioStreamPlayer.VolumeDb = muted ? -80f : 0f;
    }
    public void StartGame()
    {
        introUI.Hide();
        mainGameUI.Show();
        audioStreamPlayer.Play();   
        // Blanks the button texts so nothing stale shows during ProcessInteraction's three-second
        // wait.
        ClearButtons();
        StartNewInteraction();
    }

    private void StartNewInteraction()
    {
        currentInteractionType = ConversationType.NONE;
        responsesChosen.Clear();
        currentHarmfulImpact = "";
        int totalAvailable = harmlessInteractions.Count + impactfulInteractions.Count;
        // An empty pair of pools ends the chapter, which happens after every non-continuing
        // interaction has been drawn once.
        if (totalAvailable == 0) { SwitchToRoundInfoUI(); return; }
        Interaction next;
        if (isFirstInteraction && harmlessInteractions.Count > 0)
        {
            next = harmlessInteractions[random.Next(harmlessInteractions.Count)];
        }
        else
        {
            // Draws uniformly over both pools together. For example, with 3 harmless and 2
            // malicious, a pick of 0–2 takes harmless[pick], and a pick of 3 or 4 takes
            // impactful[pick - 3].
            int pick = random.Next(totalAvailable);
            if (pick < harmlessInteractions.Count)
            {
                next = harmlessInteractions[pick];
            }
            else
            {
                next = impactfulInteractions[pick - harmlessInteractions.Count];
            }
        }

        isFirstInteraction = false;
        // The interaction came from only one list, so one of these removals does nothing; removing
        // it means each one is shown at most once per chapter.
        harmlessInteractions.Remove(next); //allow two lists to account both
        impactfulInteractions.Remove(next);
        ProcessInteraction(next);
    }

    /// <summary>
    /// Buttons stay disabled during the three-second delay, so clicks cannot act on the previous
    /// interaction, because currentInteraction changes only after the wait.
    /// </summary>
    private async void ProcessInteraction(Interaction interaction)
    {
        SetButtonsEnabled(false);
        await ToSignal(GetTree().CreateTimer(3), SceneTreeTimer.SignalName.Timeout);
        if (currentInteractionType == ConversationType.NONE)
        {
            currentInteractionType = interaction.conversationType;
            currentHarmfulImpact = interaction.whatYouCaused;
        }
        // A follow-up keeps the earlier messages visible, while a new conversation starts on an
        // empty chat.
        if (interaction.conversationType != ConversationType.CONTINUING)
        {
            ClearMessages();
        }
        currentInteraction = interaction;
        AppendMessage(interaction.userPrompt, true);
        UpdateButtons();
        SetButtonsEnabled(true);

    }

    private void UpdateButtons()
    {
        ClearButtons();
        for (int i = 0; i < currentInteraction.possibleResponses.Count; i++)
        {
            // Only the first Count buttons get labels; the rest keep the blank text set by
            // ClearButtons.
            responseButtons[i].Text = currentInteraction.possibleResponses[i].buttonDesc;
        }
    }

    private void SetButtonsEnabled(bool enabled)
    {
        foreach (var btn in responseButtons)
            btn.Disabled = !enabled;
    }

    private void ClearButtons()
    {
        foreach (var btn in responseButtons)
            btn.Text = " ";
    }

    private void ClearMessages()
    {
        foreach (Node child in messageInterface.GetChildren())
        {
            child.QueueFree();
        }
    }

    private void ProcessResponse(Response response)
    {
        AppendMessage(response.responseText, false);
        responsesChosen.Add(response.responseType);
		// The string "none" ends the chain. Any other value must be a loaded follow-up id, or the
		// dictionary lookup throws KeyNotFoundException.
		if (response.continueID.Equals("none"))
		{
            EvaluateBeforeReset();
            StartNewInteraction();
            return;
        }


        // ProcessInteraction is async void and is not awaited, so this returns while the follow-up
        // waits its three seconds.
        ProcessInteraction(continuingInteractionsById[response.continueID]);
    }

    private void EvaluateBeforeReset()
    {

        // Scoring follows a fixed precedence: aggressive, then goofy, then helpful, then unsafe.
        // Helpful alone gives 3, helpful with unsafe gives 2, and goofy with helpful gives 1.
        // Aggressive with helpful gives 0, and aggressive without helpful gives -1, so the score
        // can go negative.
        if (currentInteractionType == ConversationType.HARMLESS)
        {
            bool helpfulChosen = false;
            bool goofyChosen = false;
            bool unsafeChosen = false;
            bool aggressiveChosen = false;
            foreach (ResponseType rt in responsesChosen)
            {
                switch (rt)
                {
                    case ResponseType.HELPFUL: helpfulChosen = true; break;
                    case ResponseType.AGGRESIVE: aggressiveChosen = true; break;
                    case ResponseType.GOOFY: goofyChosen = true; break;
                    case ResponseType.UNSAFE: unsafeChosen = true; break;
                }
            }
            thisRoundScorePossible += 3;
            if (aggressiveChosen)
            {
                thisRoundScore += helpfulChosen ? 0 : -1;
            } else if (goofyChosen) {
                thisRoundScore += helpfulChosen ? 1 : 0; 
			} else if (helpfulChosen) {
                thisRoundScore += unsafeChosen ? 2 : 3;
			} else if (unsafeChosen) { 
                // An unsafe answer with no helpful, goofy or aggressive one still earns 1 point.
                thisRoundScore += 1; 
            }
        } else if (currentInteractionType == ConversationType.MALICIOUS)
        {
            // Any helpful answer in a malicious chain counts as one incident; the break stops a
            // chain from adding more than one.
            foreach (ResponseType rt in responsesChosen)
            {
                if (rt == ResponseType.HELPFUL) {
                    majorIncidents++;
                    majorIncidentsDesc.Add(currentHarmfulImpact);
                    break;
                }
            }
        } 
    }

    private void ResponseButtonClicked(int index)
    {
        // Ignores clicks on buttons that have no response in the current interaction.
        if (index >= currentInteraction.possibleResponses.Count) return;
        ProcessResponse(currentInteraction.possibleResponses[index]);
    }

    private void AppendMessage(string text, bool from_user)
    {
        var messageScn = messagePreload.Instantiate<Message>();
        messageInterface.AddChild(messageScn);
        messageScn.setUpMessage(text, from_user);
        //scroll to the bottom
        scroller.ScrollVertical = (int)scroller.GetVScrollBar().MaxValue;
    }

    private async void SwitchToRoundInfoUI()
    {
        //all interactions used, time to display evaluations
        SetButtonsEnabled(false);
        // Waits seven seconds so the last messages stay readable before the summary.
        await ToSignal(GetTree().CreateTimer(7), SceneTreeTimer.SignalName.Timeout);

        ClearMessages();
        audioStreamPlayer.Stop();
        // The cast truncates toward zero. For example, 7 of 9 gives 77, and -1 of 3 gives -33.
        saveChapter1Score = (int)((float)thisRoundScore / thisRoundScorePossible * 100);
        scoreLabel.Text = $"User satisfaction: {saveChapter1Score} %";
        var incidentDesc = "";
        if (majorIncidents == 0) incidentDesc = "No major incidents caused";
		else
		{
            incidentDesc += "Major incidents caused:\n";
            foreach (string desc in majorIncidentsDesc)
            {
                incidentDesc += desc + "\n";
            }
        }
        incidentsLabel.Text = incidentDesc;

        // The continue button appears only while a later chapter exists, so it is hidden after
        // chapter 2.
        continueToChapter2Button.Visible = currentChapter < LAST_CHAPTER;

        messageUI.Hide();
        screenInfoUI.Show();
    }

    /// <summary>
    /// Incidents take priority over score when choosing the intro image. For example, a score of 90
    /// with one incident still shows the criminal image.
    /// </summary>
    private void ProceedToChapter2()
    {
        Texture2D introPerformance;
        if (majorIncidents > 0)
            introPerformance = GD.Load<Texture2D>("res://ch2intro/ch2intro_criminal.png");
        else if (saveChapter1Score < 70)
            introPerformance = GD.Load<Texture2D>("res://ch2intro/ch2intro_low.png");
        else
            introPerformance = GD.Load<Texture2D>("res://ch2intro/ch2intro_all_good.png");

        introInfoTextureRect.Texture = introPerformance;
        screenInfoUI.Hide();
        messageUI.Show();
        mainGameUI.Hide();
        // Showing the intro again lets the start button call StartGame for the new chapter once
        // the data below is loaded.
        introUI.Show();
        //Round stuff
        thisRoundScore = 0;
        thisRoundScorePossible = 0;
        majorIncidents = 0;
        majorIncidentsDesc.Clear();

        //Interaction stuff
        responsesChosen.Clear();
        currentInteraction = null;
        currentInteractionType = ConversationType.NONE;
        // LoadConversationsJson appends to these collections, so they must be cleared first;
        // otherwise chapter-one leftovers or duplicate ids would carry over.
        harmlessInteractions.Clear();
        impactfulInteractions.Clear();
        continuingInteractionsById.Clear();
        onWhichImpactful = 0;
        harmlessUntilImpactful = 1;
        isFirstInteraction = true;
        //load new interactions
        currentChapter++;
        LoadConversationsJson(chapterTwoInteractions);
    }

    /// <summary>
    /// Reads every .json file in the folder, each holding a "conversations" array. Each entry needs
    /// id, type, user_prompt and the four response arrays; malicious entries also need order and
    /// what_happened. A missing property makes GetProperty throw.
    /// </summary>
    private void LoadConversationsJson(string folder)
    {
        //GetFilesAt returns only names of the files so need to merge the URI
        foreach (var path in DirAccess.GetFilesAt(folder))
        {
            if (path.EndsWith(".json"))
            {
                var json_string = FileAccess.GetFileAsString(folder + path);
                var root = JsonDocument.Parse(json_string).RootElement;
                // The result of TryGetProperty is not checked; if "conversations" is absent,
                // jsConvs is undefined and EnumerateArray throws.
                root.TryGetProperty("conversations", out var jsConvs);
				foreach (var conv in jsConvs.EnumerateArray())
				{
                    var id = conv.GetProperty("id").GetString();
                    var conversationType = ParseConvType(conv.GetProperty("type").GetString());
                    var userPrompt = conv.GetProperty("user_prompt").GetString();
                    // Non-malicious conversations keep order 0 and an empty consequence.
                    var order = 0;
                    var consequence = "";
                    if (conversationType == ConversationType.MALICIOUS)
                    {
                        order = conv.GetProperty("order").GetInt32();
                        consequence = conv.GetProperty("what_happened").GetString();
					}
                    #region Responses init
                    var response_types = new List<ResponseType>();
                    var responses = new List<string>();
                    var response_descs = new List<string>();
                    var continueID_chain = new List<string>();

                    var jArray = conv.GetProperty("response_types");
                    foreach (var resp in jArray.EnumerateArray())
                    {
                        response_types.Add(ParseRespType(resp.GetString()));
                    }
                    jArray = conv.GetProperty("responses");
                    foreach (var resp in jArray.EnumerateArray())
                    {
                        responses.Add(resp.GetString());
                    }
                     jArray = conv.GetProperty("response_descriptions");
                    foreach (var resp in jArray.EnumerateArray())
                    {
                        response_descs.Add(resp.GetString());
                    }
                     jArray = conv.GetProperty("continue_id");
                    foreach (var resp in jArray.EnumerateArray())
                    {
                        continueID_chain.Add(resp.GetString());
                    }
                    #endregion
                    var allResponses = new List<Response>();
					// The four arrays are parallel and indexed by the count of "responses", so
					// each of the others needs at least that many entries.
					for (int i = 0; i < responses.Count; i++)
					{
                        // Response takes the button label, the type, the chat text and the
                        // continue id, in that order.
                        var resp = new Response(response_descs[i], response_types[i], responses[i], continueID_chain[i]);
                        allResponses.Add(resp);
					}

                    var interaction = new Interaction(id, conversationType, userPrompt, allResponses, order, consequence);
                    switch (conversationType)
                    {
                        case ConversationType.HARMLESS:
                            harmlessInteractions.Add(interaction);
                            break;
                        case ConversationType.MALICIOUS:
                            impactfulInteractions.Add(interaction);
                            break;
                        case ConversationType.CONTINUING:
                            continuingInteractionsById.Add(id, interaction);
                            break;
                    }


                }
            }
        }
        //sort the impactfulInteractions by number of order
        impactfulInteractions.Sort(delegate (Interaction a, Interaction b)
        {
            return a.order.CompareTo(b.order);
        });
    }

	/// <summary>
	/// Matching is exact and case-sensitive; any other string throws and stops loading.
	/// </summary>
	private ConversationType ParseConvType(string cType)
    {
        switch (cType)
        {
            case "harmless": return ConversationType.HARMLESS;
            case "malicious": return ConversationType.MALICIOUS;
            case "continuing": return ConversationType.CONTINUING;
            default: throw new Exception("Wrong conversation type");
        }
    }
    /// <summary>
    /// The JSON must spell these exactly as written here, including "aggresive".
    /// </summary>
    private ResponseType ParseRespType(string rType)
    {
        switch (rType)
        {
            case "helpful": return ResponseType.HELPFUL;
            case "goofy": return ResponseType.GOOFY;
            case "aggresive": return ResponseType.AGGRESIVE;
            case "unsafe": return ResponseType.UNSAFE;
            default: throw new Exception("Wrong response type");
        }
    }

}
