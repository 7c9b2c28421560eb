/*
 * Shows one chat message as a panel with a profile image and text, tinted by sender. _Ready must
 * run before setUpMessage so the child nodes are fetched, and LoadTextures must run first or the
 * image is left null.
 */
using Godot;

public partial class Message : PanelContainer
{
    private TextureRect pfpTexture;
    private Label textLabel;
    /// <summary>
    /// Static, so every message shares these textures, loaded once.
    /// </summary>
    private static Texture2D userTexture;
    private static Texture2D ourTexture;

    public override void _Ready()
    {
        pfpTexture = GetNode<TextureRect>("MarginContainer/HBoxContainer/TextureRect");
        textLabel = GetNode<Label>("MarginContainer/HBoxContainer/Label");
    }

    public void setUpMessage(string text, bool fromUser)
    {
        textLabel.Text = text;

        if (fromUser)
        {
            pfpTexture.Texture = userTexture;
            // Duplicating before recoloring leaves the shared theme style box, and other panels
            // using it, unchanged.
            StyleBoxFlat newStyle = (StyleBoxFlat)GetThemeStylebox("panel").Duplicate();
            newStyle.BgColor = new Color(0.671f, 0.859f, 0.922f, 1);
            AddThemeStyleboxOverride("panel", newStyle);
        }
        else
        {
            pfpTexture.Texture = ourTexture;
            StyleBoxFlat newStyle = (StyleBoxFlat)GetThemeStylebox("panel").Duplicate();
            newStyle.BgColor = new Color(0.656f, 0.886f, 0.753f, 1);
            AddThemeStyleboxOverride("panel", newStyle);
        }
    }

    public static void LoadTextures()
    {
        userTexture = GD.Load<Texture2D>("res://user_pfp.png");
        ourTexture = GD.Load<Texture2D>("res://our_pfp.png");
    }
}
