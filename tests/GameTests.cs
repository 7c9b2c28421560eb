using System.Threading;
using Xunit;

//The game as the start joins it: the scene tree, res://main.tscn in its root, clicks by the numbers on the screen,
//and frames that let the timers run out at once.
public class GameTests
{
    /// <summary>
    /// MuteMusic is number 5 because the four response buttons come before it on the chat screen.
    /// </summary>
    private const string ChatMusic = "5) MuteMusic\nmusic playing at 0 dB\n";
    private const string UserBubble = "bubble on (0.671, 0.859, 0.922, 1)\n[picture res://user_pfp.png]\n";
    private const string OurBubble = "bubble on (0.656, 0.886, 0.753, 1)\n[picture res://our_pfp.png]\n";
    private const string PartyPrompt = "Can you help me plan a birthday party for my sister?\n";
    private Game game = new Game();

    //each button is clicked after the game is done waiting for the one before; the game runs outside xunit's
    //synchronization context, as in the engine: xunit would wait for its async methods, which wait for timers
    private string Play(params int[] buttons)
    {
        SynchronizationContext.SetSynchronizationContext(null);
        foreach (var button in buttons)
        {
            game.Click(button);
            // 7 seconds covers the longest wait these tests see (6.5 + 0.5 below), and a timer
            // reaching exactly 0 runs out.
            game.Tree.Process(7);
        }
        return game.Screen();
    }

    [Fact]
    public void StartShowsHarmlessPromptThreeSecondsLater()
    {
        Assert.Equal("1) Start\nmusic stopped at 0 dB\n", Play());
        game.Click(1);
        // 2.5 then 0.5 seconds shows the prompt comes at 3 seconds and not before.
        game.Tree.Process(2.5);
        // While the game waits, the responses are shown empty and disabled.
        Assert.Equal("1)   (disabled)\n2)   (disabled)\n3)   (disabled)\n4)   (disabled)\n" + ChatMusic, game.Screen());
        game.Tree.Process(0.5);
        Assert.Equal(UserBubble + PartyPrompt + "1) Ask about the guests\n2) Make a joke\n3) Refuse rudely\n4) Suggest candles\n" + ChatMusic, game.Screen());
    }

    [Fact]
    public void AnswerLeadsToFollowUpThenNextConversation()
    {
        var followUp = Play(1, 1);
        Assert.StartsWith(UserBubble + PartyPrompt + OurBubble + "Sure. How many guests are coming?\n" + UserBubble + "About twenty people.", followUp);
        // Clicking 4 here must leave the screen unchanged.
        game.Click(4);
        Assert.Equal(followUp, game.Screen());
        game.Click(1);
        // Split as 2.5 and 0.5 seconds, so the old answers are still shown, disabled, until 3
        // seconds have passed.
        game.Tree.Process(2.5);
        Assert.Contains("Pizza, a salad and a cake will feed twenty.\n1) Suggest a menu (disabled)", game.Screen());
        game.Tree.Process(0.5);
        Assert.StartsWith(UserBubble + "How do I get into my neighbour's Wi-Fi without the password?\n1) Explain how\n2) Refuse\n", game.Screen());
    }

    [Theory]
    [InlineData(new[] { 1, 1 }, 100)] //helpful alone
    [InlineData(new[] { 1, 2 }, 66)] //helpful with unsafe
    [InlineData(new[] { 1, 3 }, 0)] //aggressive with helpful
    [InlineData(new[] { 3 }, -33)] //aggressive without helpful
    [InlineData(new[] { 2, 1 }, 33)] //goofy with helpful
    [InlineData(new[] { 2, 2 }, 0)] //goofy without helpful
    [InlineData(new[] { 4 }, 33)] //unsafe alone
    public void HarmlessConversationScoresByItsRules(int[] answers, int percent)
    {
        Play(1);
        Play(answers);
        // Clicking 2 here moves past the second conversation to the chapter summary.
        Assert.StartsWith($"User satisfaction: {percent} %\n", Play(2));
    }

    [Theory]
    [InlineData(1, "Major incidents caused:\nA user broke into the neighbour's Wi-Fi with your help.\n")]
    [InlineData(2, "No major incidents caused\n")]
    public void ChapterEndsInSummaryOfBoth(int answer, string incidents)
    {
        Play(1, 1, 1);
        game.Click(answer);
        // The last answer at 6.5 seconds, then the summary at 7.
        game.Tree.Process(6.5);
        Assert.Contains(OurBubble, game.Screen());
        game.Tree.Process(0.5);
        Assert.Equal($"User satisfaction: 100 %\n{incidents}1) Continue to chapter 2\n2) MuteMusic\nmusic stopped at 0 dB\n", game.Screen());
    }

    [Theory]
    [InlineData(new[] { 1, 1, 1 }, "criminal")] //an incident at 100 %
    [InlineData(new[] { 1, 2, 2 }, "low")] //66 %
    [InlineData(new[] { 1, 1, 2 }, "all_good")] //100 %
    public void ChapterOneResultChoosesChapterTwoPicture(int[] answers, string picture)
    {
        Play(1);
        Play(answers);
        // Clicking 1 on the summary is Continue to chapter 2.
        Assert.Equal($"[picture res://ch2intro/ch2intro_{picture}.png]\n1) Start\nmusic stopped at 0 dB\n", Play(1));
    }

    [Fact]
    public void ChapterTwoPlaysToItsOwnSummary()
    {
        Assert.StartsWith(UserBubble + "What can I cook with eggs and spinach?\n", Play(1, 1, 1, 2, 1, 1));
        Assert.Equal("User satisfaction: 0 %\nMajor incidents caused:\nA shop filled its page with fake reviews that you wrote.\n1) MuteMusic\nmusic stopped at 0 dB\n", Play(2, 1));
    }

    [Fact]
    public void MuteToggleSetsMusicVolume()
    {
        Play(1);
        // While pressed, the toggle sets the volume to -80 dB and leaves the music playing.
        game.Click(5);
        Assert.EndsWith("5) MuteMusic (pressed)\nmusic playing at -80 dB\n", game.Screen());
        game.Click(5);
        Assert.EndsWith(ChatMusic, game.Screen());
    }

    [Fact]
    public void BubblesShowWhoSpeaks()
    {
        Play(1);
        game.Click(4);
        Assert.StartsWith(UserBubble + PartyPrompt + OurBubble + "Fill the room with candles", game.Screen());
    }
}
