//The start: does the Godot engine's part on the stand-in in stubs/, in a terminal. It runs the scene tree's timers in real time,
//prints what is visible whenever it changes, clicks the button whose number is typed, and ends at the end of its input.
using Godot;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

var game = new Game();
var clock = Stopwatch.StartNew();
// ReadLine runs on its own task so frames keep coming while nobody types.
var input = Task.Run(Console.ReadLine);
var shown = "";
while (true)
{
    game.Tree.Process(clock.Elapsed.TotalSeconds);
    // Restarting right after Process makes each delta the time since the last frame, waiting
    // included.
    clock.Restart();
    var screen = game.Screen();
    if (screen != shown) Console.WriteLine((shown = screen) + "----");
    // With no line typed, a frame runs about every 50 ms.
    if (!input.Wait(50)) continue;
    // A null line means the input has ended.
    if (input.Result == null) break;
    if (int.TryParse(input.Result, out int number)) game.Click(number);
    input = Task.Run(Console.ReadLine);
}

public class Game
{
    public SceneTree Tree { get; } = new SceneTree();
    private List<BaseButton> buttons = new List<BaseButton>();

    public Game()
    {
        Tree.Root.AddChild(GD.Load<PackedScene>("res://main.tscn").Instantiate<Node>());
    }

    //the buttons are numbered as the screen shows them
    public void Click(int number)
    {
        // Screen rebuilds the button list, so the number goes to the button shown now.
        Screen();
        if (number >= 1 && number <= buttons.Count) buttons[number - 1].Click();
    }

    public string Screen()
    {
        buttons.Clear();
        return Draw(Tree.Root);
    }

    private string Draw(Node node)
    {
        // A hidden node hides its whole subtree, and its buttons get no number.
        if (node is CanvasItem item && !item.Visible) return "";
        // Added before its text is built, so buttons.Count is this button's own number.
        if (node is BaseButton button) buttons.Add(button);
        var text = node switch
        {
            Message message => $"bubble on {((StyleBoxFlat)message.GetThemeStylebox("panel")).BgColor}\n",
            Label label when label.Text != "" => label.Text.TrimEnd('\n') + "\n",
            TextureRect rect when rect.Texture != null => $"[picture {rect.Texture.ResourcePath}]\n",
            Button btn => $"{buttons.Count}) {btn.Text}{(btn.Disabled ? " (disabled)" : "")}\n",
            BaseButton toggle => $"{buttons.Count}) {toggle.Name}{(toggle.ButtonPressed ? " (pressed)" : "")}\n",
            AudioStreamPlayer music => $"music {(music.Playing ? "playing" : "stopped")} at {music.VolumeDb} dB\n",
            _ => "",
        };
        foreach (var child in node.GetChildren()) text += Draw(child);
        return text;
    }
}
