//Stand-in for the Godot engine: the members of Godot's API that src/ calls, and what the start in example/ needs to drive them.
//It draws nothing and plays no sound; the start does the engine's part.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Godot
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ExportAttribute : Attribute
    {
    }

    public class GodotObject
    {
        private Dictionary<string, Action> signals = new Dictionary<string, Action>();

        //each awaiter goes on once, when its signal is emitted
        public void EmitSignal(string signal)
        {
            signals.Remove(signal, out var awaiting);
            awaiting?.Invoke();
        }

        public SignalAwaiter ToSignal(GodotObject source, string signal)
        {
            return new SignalAwaiter(continuation => source.signals[signal] = source.signals.GetValueOrDefault(signal) + continuation);
        }
    }

    public class SignalAwaiter : INotifyCompletion
    {
        private Action<Action> connect;

        public SignalAwaiter(Action<Action> connect)
        {
            this.connect = connect;
        }

        public bool IsCompleted => false;
        public SignalAwaiter GetAwaiter() => this;
        public void OnCompleted(Action continuation) => connect(continuation);
        /// <summary>
        /// Godot's GetResult returns the signal's arguments; this returns nothing.
        /// </summary>
        public void GetResult() { }
    }

    public class Node : GodotObject
    {
        private List<Node> children = new List<Node>();
        private Node parent;
        private SceneTree tree;
        public string Name { get; set; }

        public virtual void _Ready() { }
        public SceneTree GetTree() => tree;
        public List<Node> GetChildren() => children.ToList();

        /// <summary>
        /// Unlike Godot, this neither rejects a node that has a parent already nor renames a
        /// duplicate sibling name.
        /// </summary>
        public void AddChild(Node node)
        {
            node.parent = this;
            children.Add(node);
            if (tree != null) node.EnterTree(tree);
        }

        //children are ready before their parent
        internal void EnterTree(SceneTree sceneTree)
        {
            tree = sceneTree;
            foreach (var child in children) child.EnterTree(sceneTree);
            // _Ready runs again on each entry into a tree, where Godot runs it only on the first.
            _Ready();
        }

        /// <summary>
        /// A missing name makes Single throw, where Godot reports an error and gives null.
        /// </summary>
        public T GetNode<T>(string path) where T : class
        {
            return (T)(object)path.Split('/').Aggregate(this, (node, name) => node.children.Single(child => child.Name == name));
        }

        /// <summary>
        /// The node leaves its parent at once, where Godot frees it at the end of the frame.
        /// </summary>
        public void QueueFree()
        {
            parent?.children.Remove(this);
            parent = null;
        }
    }

    public class SceneTree : GodotObject
    {
        private List<SceneTreeTimer> timers = new List<SceneTreeTimer>();
        public Node Root { get; } = new Node { Name = "root" };

        public SceneTree()
        {
            Root.EnterTree(this);
        }

        public SceneTreeTimer CreateTimer(double timeSec)
        {
            var timer = new SceneTreeTimer { TimeLeft = timeSec };
            timers.Add(timer);
            return timer;
        }

        //one frame: counts the timers down by delta and emits timeout on those that ran out
        public void Process(double delta)
        {
            foreach (var timer in timers.ToList())
            {
                timer.TimeLeft -= delta;
                if (timer.TimeLeft > 0) continue;
                timers.Remove(timer);
                timer.EmitSignal(SceneTreeTimer.SignalName.Timeout);
            }
        }
    }

    public class SceneTreeTimer : GodotObject
    {
        public double TimeLeft { get; set; }

        public class SignalName
        {
            public static readonly string Timeout = "timeout";
        }
    }

    public class CanvasItem : Node
    {
        public bool Visible { get; set; } = true;
        public void Show() => Visible = true;
        public void Hide() => Visible = false;
    }

    public class Control : CanvasItem
    {
        private Dictionary<string, StyleBox> styleboxOverrides = new Dictionary<string, StyleBox>();

        /// <summary>
        /// Without an override this gives a new StyleBoxFlat, where Godot falls back to the theme's
        /// stylebox.
        /// </summary>
        public StyleBox GetThemeStylebox(string name) => styleboxOverrides.GetValueOrDefault(name) ?? new StyleBoxFlat();
        public void AddThemeStyleboxOverride(string name, StyleBox stylebox) => styleboxOverrides[name] = stylebox;
    }

    public class AspectRatioContainer : Control
    {
    }

    public class MarginContainer : Control
    {
    }

    public class VBoxContainer : Control
    {
    }

    public class HBoxContainer : Control
    {
    }

    public class PanelContainer : Control
    {
    }

    public class ScrollContainer : Control
    {
        private VScrollBar vScrollBar = new VScrollBar();
        public int ScrollVertical { get; set; }
        public VScrollBar GetVScrollBar() => vScrollBar;
    }

    public class VScrollBar : Control
    {
        public double MaxValue { get; set; }
    }

    public class Label : Control
    {
        public string Text { get; set; } = "";
    }

    public class TextureRect : Control
    {
        public Texture2D Texture { get; set; }
    }

    public class BaseButton : Control
    {
        public event Action Pressed;
        public event Action<bool> Toggled;
        public bool Disabled { get; set; }
        public bool ToggleMode { get; set; }
        /// <summary>
        /// Setting this raises no Toggled, unlike Godot, which emits toggled when a toggle button's
        /// state changes.
        /// </summary>
        public bool ButtonPressed { get; set; }

        //a click as Godot's: nothing on a disabled button, and a toggle button flips
        public void Click()
        {
            if (Disabled) return;
            if (ToggleMode) Toggled?.Invoke(ButtonPressed = !ButtonPressed);
            Pressed?.Invoke();
        }
    }

    public class Button : BaseButton
    {
        public string Text { get; set; } = "";
    }

    public class TextureButton : BaseButton
    {
    }

    public class AudioStreamPlayer : Node
    {
        public float VolumeDb { get; set; }
        public bool Playing { get; private set; }
        public void Play() => Playing = true;
        public void Stop() => Playing = false;
    }

    public class Resource : GodotObject
    {
        public string ResourcePath { get; set; } = "";
        public Resource Duplicate() => (Resource)MemberwiseClone();
    }

    public class Texture2D : Resource
    {
    }

    public class StyleBox : Resource
    {
    }

    public class StyleBoxFlat : StyleBox
    {
        public Color BgColor { get; set; }
    }

    public struct Color
    {
        public float R, G, B, A;

        public Color(float r, float g, float b, float a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public override string ToString() => $"({R}, {G}, {B}, {A})";
    }

    public class PackedScene : Resource
    {
        private Func<Node> build;

        public PackedScene(Func<Node> build)
        {
            this.build = build;
        }

        public T Instantiate<T>() where T : class => (T)(object)build();
    }

    public static class GD
    {
        //a scene from the scene stand-ins, else a picture from its file under res://
        public static T Load<T>(string path) where T : class
        {
            // A missing resource throws here, where Godot gives null with an error; any other path
            // becomes a Texture2D.
            if (Scenes.Builders.TryGetValue(path, out var build)) return (T)(object)new PackedScene(build) { ResourcePath = path };
            if (!File.Exists(ProjectSettings.GlobalizePath(path))) throw new FileNotFoundException("No resource at " + path);
            return (T)(object)new Texture2D { ResourcePath = path };
        }
    }

    public static class ProjectSettings
    {
        //res:// is the folder that holds project.godot, found from the current directory upward
        private static string resFolder = FindResFolder(new DirectoryInfo(Directory.GetCurrentDirectory()));

        private static string FindResFolder(DirectoryInfo folder)
        {
            if (folder == null) throw new DirectoryNotFoundException("No project.godot here or above");
            return File.Exists(Path.Combine(folder.FullName, "project.godot")) ? folder.FullName : FindResFolder(folder.Parent);
        }

        public static string GlobalizePath(string path) => Path.Combine(resFolder, path.Replace("res://", ""));
    }

    public static class DirAccess
    {
        public static string[] GetFilesAt(string path) => Directory.GetFiles(ProjectSettings.GlobalizePath(path)).Select(Path.GetFileName).Order().ToArray();
    }

    public static class FileAccess
    {
        public static string GetFileAsString(string path) => File.ReadAllText(ProjectSettings.GlobalizePath(path));
    }
}
