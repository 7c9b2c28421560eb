//Stand-in for the two scenes that Godot's editor would save, built in code: res://main.tscn (TopUI) and res://message.tscn (Message).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Godot
{
    public static class Scenes
    {
        public static readonly Dictionary<string, Func<Node>> Builders = new Dictionary<string, Func<Node>>
        {
            ["res://main.tscn"] = MainScene,
            ["res://message.tscn"] = () => Make<Message>("Message", Make<MarginContainer>("MarginContainer", Make<HBoxContainer>("HBoxContainer", Make<TextureRect>("TextureRect"), Make<Label>("Label")))),
        };

        private static T Make<T>(string name, params Node[] children) where T : Node, new()
        {
            var node = new T { Name = name };
            foreach (var child in children) node.AddChild(child);
            return node;
        }

        private static Node MainScene()
        {
            var responseButtons = Enumerable.Range(1, 4).Select(i => new Button { Name = "Response" + i }).ToArray();
            var startButton = new Button { Name = "StartButton", Text = "Start" };
            var continueToChapter2Button = new Button { Name = "ContinueButton", Text = "Continue to chapter 2" };
            var toggleMusicButton = new TextureButton { Name = "MuteMusic", ToggleMode = true };
            var introInfoTextureRect = new TextureRect { Name = "IntroInfo" };
            var chat = Make<PanelContainer>("Chat", Make<MarginContainer>("MarginContainer", Make<ScrollContainer>("ScrollContainer", Make<VBoxContainer>("VBoxContainer"))));
            var top = Make<TopUI>("TopUI",
                Make<AspectRatioContainer>("IntroUI", introInfoTextureRect, startButton),
                Make<AspectRatioContainer>("MainGameUI", Make<Control>("Control",
                    Make<PanelContainer>("PanelContainer",
                        Make<MarginContainer>("MarginContainer", Make<VBoxContainer>("VBoxContainer", chat, Make<HBoxContainer>("Responses", responseButtons))),
                        Make<VBoxContainer>("ScreenInfo", Make<Label>("ScoreLabel"), Make<Label>("IncidentsLabel"), continueToChapter2Button)),
                    toggleMusicButton)),
                Make<AudioStreamPlayer>("AudioStreamPlayer"));
            //the exported fields, set as Godot sets them when it loads the scene
            var exports = new Dictionary<string, object>
            {
                ["responseButtons"] = responseButtons,
                ["startButton"] = startButton,
                ["continueToChapter2Button"] = continueToChapter2Button,
                ["toggleMusicButton"] = toggleMusicButton,
                ["introInfoTextureRect"] = introInfoTextureRect,
            };
            // Godot sets exported values before the node enters the tree, and so does this,
            // because top is not in a tree yet, so TopUI's _Ready finds these fields already set.
            foreach (var export in exports) typeof(TopUI).GetField(export.Key, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(top, export.Value);
            return top;
        }
    }
}
