using System;
using System.Collections.Generic;
using System.Text;
using CampingManager.Audio;
using Godot;

namespace CampingManager.UI
{
	/// <summary>Shared look and small widget factories for the game's interface.</summary>
	public static class Ui
	{
		public static readonly Color Paper = new Color("f6efdd");
		public static readonly Color PaperDark = new Color("e8dcc0");
		public static readonly Color Ink = new Color("3b2f24");
		public static readonly Color InkSoft = new Color("7a6a57");
		public static readonly Color Forest = new Color("2f5238");
		public static readonly Color ForestLight = new Color("3f6b49");
		public static readonly Color Orange = new Color("e07b39");
		public static readonly Color Good = new Color("3f8f4a");
		public static readonly Color Bad = new Color("c0453a");
		public static readonly Color Gold = new Color("e6b434");
		public static readonly Color Sky = new Color("3f7fb0");

		private static Theme _theme;
		private static Font _font;
		private static Font _bold;
		private static Font _title;
		private static Texture2D _boxEmpty;
		private static Texture2D _boxTicked;

		public static Font Font => _font ??= MakeFont(400);
		public static Font Bold => _bold ??= MakeFont(700);
		public static Font Title => _title ??= MakeFont(800, display: true);

		private static Font MakeFont(int weight, bool italic = false, bool display = false)
		{
			var emoji = new SystemFont { FontNames = new[] { "Segoe UI Emoji", "Noto Color Emoji", "Apple Color Emoji" } };
			var symbols = new SystemFont { FontNames = new[] { "Segoe UI Symbol", "DejaVu Sans" } };
			var font = new SystemFont
			{
				FontNames = display
					? new[] { "Segoe UI Black", "Arial Black", "Segoe UI", "Arial" }
					: new[] { "Segoe UI", "Helvetica", "Arial" },
				FontWeight = weight,
				FontItalic = italic,
				Antialiasing = TextServer.FontAntialiasing.Gray,
				Hinting = TextServer.Hinting.Light,
			};
			font.Fallbacks = new Godot.Collections.Array<Font> { symbols, emoji };
			return font;
		}

		public static StyleBoxFlat Box(Color bg, int radius = 10, int pad = 10, Color? border = null, int borderW = 0, int shadow = 0)
		{
			var box = new StyleBoxFlat
			{
				BgColor = bg,
				CornerRadiusTopLeft = radius,
				CornerRadiusTopRight = radius,
				CornerRadiusBottomLeft = radius,
				CornerRadiusBottomRight = radius,
				ContentMarginLeft = pad,
				ContentMarginRight = pad,
				ContentMarginTop = pad * 0.7f,
				ContentMarginBottom = pad * 0.7f,
				AntiAliasing = true,
			};
			if (border is Color b)
			{
				box.BorderColor = b;
				box.BorderWidthLeft = box.BorderWidthRight = box.BorderWidthTop = box.BorderWidthBottom = borderW;
			}
			if (shadow > 0)
			{
				box.ShadowColor = new Color(0f, 0f, 0f, 0.28f);
				box.ShadowSize = shadow;
				box.ShadowOffset = new Vector2(0f, shadow * 0.4f);
			}
			return box;
		}

		public static Theme Theme
		{
			get
			{
				if (_theme != null)
					return _theme;

				var t = new Theme { DefaultFont = Font, DefaultFontSize = 15 };
				var line = new Color("d9caa6");
				t.SetStylebox("panel", "PanelContainer", Box(Paper, 12, 12, line, 1, 8));
				t.SetStylebox("panel", "Panel", Box(Paper, 12, 12, line, 1, 8));
				t.SetColor("font_color", "Label", Ink);

				var normal = Box(Forest, 8, 10, new Color("24402b"), 1);
				var hover = Box(ForestLight, 8, 10, new Color("24402b"), 1);
				var pressed = Box(Orange, 8, 10, new Color("b35d24"), 1);
				var disabled = Box(new Color("b9b09c"), 8, 10);
				t.SetStylebox("normal", "Button", normal);
				t.SetStylebox("hover", "Button", hover);
				t.SetStylebox("pressed", "Button", pressed);
				t.SetStylebox("hover_pressed", "Button", pressed);
				t.SetStylebox("disabled", "Button", disabled);
				t.SetStylebox("focus", "Button", new StyleBoxEmpty());
				t.SetColor("font_color", "Button", Paper);
				t.SetColor("font_hover_color", "Button", Colors.White);
				t.SetColor("font_pressed_color", "Button", Colors.White);
				t.SetColor("font_hover_pressed_color", "Button", Colors.White);
				t.SetColor("font_disabled_color", "Button", new Color("efe8d8"));
				t.SetColor("font_focus_color", "Button", Paper);
				t.SetFont("font", "Button", Bold);

				t.SetStylebox("background", "ProgressBar", Box(new Color("d8ccb0"), 5, 0));
				t.SetStylebox("fill", "ProgressBar", Box(Good, 5, 0));
				t.SetColor("font_color", "ProgressBar", Ink);

				t.SetStylebox("panel", "PopupMenu", Box(Paper, 8, 6, line, 1, 6));
				t.SetStylebox("hover", "PopupMenu", Box(new Color("eadfc4"), 6, 6));
				t.SetColor("font_color", "PopupMenu", Ink);
				t.SetColor("font_hover_color", "PopupMenu", Ink);
				t.SetConstant("v_separation", "PopupMenu", 8);

				t.SetStylebox("panel", "TooltipPanel", Box(new Color("2b2620"), 6, 8));
				t.SetColor("font_color", "TooltipLabel", Paper);
				t.SetFontSize("font_size", "TooltipLabel", 14);

				t.SetStylebox("separator", "HSeparator", new StyleBoxLine { Color = line, Thickness = 1 });
				t.SetConstant("separation", "HSeparator", 8);
				t.SetConstant("separation", "VBoxContainer", 5);
				t.SetConstant("separation", "HBoxContainer", 6);

				t.SetStylebox("scroll", "VScrollBar", Box(new Color(0f, 0f, 0f, 0.06f), 4, 3));
				t.SetStylebox("grabber", "VScrollBar", Box(new Color("c3b28e"), 4, 3));
				t.SetStylebox("grabber_highlight", "VScrollBar", Box(new Color("a8946b"), 4, 3));
				t.SetStylebox("grabber_pressed", "VScrollBar", Box(Orange, 4, 3));

				t.SetColor("default_color", "RichTextLabel", Ink);
				t.SetFont("bold_font", "RichTextLabel", Bold);
				t.SetFont("normal_font", "RichTextLabel", Font);

				_theme = t;
				return t;
			}
		}

		public static Label Label(string text, int size = 15, Color? color = null, bool bold = false, bool wrap = false)
		{
			var l = new Label { Text = text, MouseFilter = Control.MouseFilterEnum.Ignore };
			l.AddThemeFontSizeOverride("font_size", size);
			if (color is Color c)
				l.AddThemeColorOverride("font_color", c);
			if (bold)
				l.AddThemeFontOverride("font", Bold);
			if (wrap)
			{
				l.AutowrapMode = TextServer.AutowrapMode.WordSmart;
				l.CustomMinimumSize = new Vector2(10f, 0f);
				l.SizeFlagsHorizontal = Control.SizeFlags.ExpandFill;
			}
			return l;
		}

		public static Label Heading(string text, int size = 20, Color? color = null)
		{
			var l = Label(text, size, color ?? Forest, bold: true);
			l.AddThemeFontOverride("font", Title);
			return l;
		}

		public static Button Button(string text, Action onClick, int size = 15, string tooltip = null)
		{
			var b = new Button
			{
				Text = text,
				TooltipText = tooltip ?? "",
				FocusMode = Control.FocusModeEnum.None,
				MouseDefaultCursorShape = Control.CursorShape.PointingHand,
			};
			b.AddThemeFontSizeOverride("font_size", size);
			if (onClick != null)
				b.Pressed += onClick;
			return b;
		}

		public static Button RowButton(string text, Action onClick, int size = 14)
		{
			var b = Button(text, onClick, size);
			b.Alignment = HorizontalAlignment.Left;
			b.AddThemeStyleboxOverride("normal", Box(new Color(1f, 1f, 1f, 0f), 6, 6));
			b.AddThemeStyleboxOverride("hover", Box(new Color("eadfc4"), 6, 6));
			b.AddThemeStyleboxOverride("pressed", Box(new Color("e2d3b0"), 6, 6));
			b.AddThemeColorOverride("font_color", Ink);
			b.AddThemeColorOverride("font_hover_color", Ink);
			b.AddThemeColorOverride("font_pressed_color", Ink);
			b.AddThemeFontOverride("font", Font);
			return b;
		}

		public static CheckBox CheckBox(string text, int size = 14)
		{
			var b = new CheckBox
			{
				Text = text,
				FocusMode = Control.FocusModeEnum.None,
				MouseDefaultCursorShape = Control.CursorShape.PointingHand,
				AutowrapMode = TextServer.AutowrapMode.WordSmart,
				SizeFlagsHorizontal = Control.SizeFlags.ExpandFill,
			};
			b.AddThemeFontSizeOverride("font_size", size);
			b.AddThemeFontOverride("font", Bold);
			foreach (var state in new[] { "normal", "hover", "pressed", "hover_pressed" })
				b.AddThemeStyleboxOverride(state, Box(state.StartsWith("hover") ? new Color("eadfc4") : new Color(1f, 1f, 1f, 0f), 6, 6));
			foreach (var key in new[] { "font_color", "font_hover_color", "font_pressed_color", "font_hover_pressed_color" })
				b.AddThemeColorOverride(key, Ink);
			b.AddThemeConstantOverride("h_separation", 8);
			b.AddThemeIconOverride("unchecked", _boxEmpty ??= TickIcon(false));
			b.AddThemeIconOverride("checked", _boxTicked ??= TickIcon(true));
			b.Toggled += _ => Sfx.Play(Snd.UiClick, 0f);
			return b;
		}

		private static ImageTexture TickIcon(bool ticked)
		{
			string svg = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\">"
				+ $"<rect x=\"1.5\" y=\"1.5\" width=\"17\" height=\"17\" rx=\"4\" fill=\"{(ticked ? "#2f5238" : "#fffaf0")}\" stroke=\"#2f5238\" stroke-width=\"2\"/>"
				+ (ticked ? "<path d=\"M5.5 10.5l3.2 3.2 6-7\" fill=\"none\" stroke=\"#f6efdd\" stroke-width=\"2.4\" stroke-linecap=\"round\" stroke-linejoin=\"round\"/>" : "")
				+ "</svg>";
			var img = new Image();
			img.LoadSvgFromString(svg, 2f);
			var tex = ImageTexture.CreateFromImage(img);
			tex.SetSizeOverride(new Vector2I(20, 20));
			return tex;
		}

		public static HBoxContainer DisplayPicker(int size = 14)
		{
			var row = HBox(4);
			var buttons = new List<(Button, DisplayMode)>();
			var modes = new (DisplayMode, string, string)[]
			{
				(DisplayMode.Windowed, Loc.T("Windowed"), Loc.T("A window, so you can pretend you're working. (F11 or Alt+Enter toggles)")),
				(DisplayMode.Borderless, Loc.T("Borderless"), Loc.T("Fills the screen, and alt-tab is instant. (F11 or Alt+Enter toggles)")),
				(DisplayMode.Fullscreen, Loc.T("Fullscreen"), Loc.T("Takes over the whole monitor. A bit faster, but alt-tab blinks. (F11 or Alt+Enter toggles)")),
			};
			foreach (var (mode, name, tip) in modes)
			{
				var b = Button(name, () => Settings.SetDisplay(mode), size, tip);
				b.ToggleMode = true;
				b.SizeFlagsHorizontal = Control.SizeFlags.ExpandFill;
				row.AddChild(b);
				buttons.Add((b, mode));
			}
			Action refresh = () =>
			{
				foreach (var (b, mode) in buttons)
					b.SetPressedNoSignal(Settings.Display == mode);
			};
			row.TreeEntered += () => Settings.DisplayChanged += refresh;
			row.TreeExiting += () => Settings.DisplayChanged -= refresh;
			refresh();
			return row;
		}

		public static HBoxContainer AdPicker(Action ask, int fontSize = 14)
		{
			var row = HBox(4);
			var buttons = new List<(Button, AdChoice)>();
			Action refresh = () =>
			{
				foreach (var (b, choice) in buttons)
					b.SetPressedNoSignal(Settings.Ads == choice);
			};
			var choices = new (AdChoice, string, string)[]
			{
				(AdChoice.Real, Loc.T("Real ads"), Loc.T("Signs can show real ads, marked as such. The game goes online to fetch them.")),
				(AdChoice.MadeUp, Loc.T("Made-up ads"), Loc.T("Signs only show made-up ads, and the game never goes online.")),
			};
			foreach (var (choice, name, tip) in choices)
			{
				var b = Button(name, () =>
				{
					if (choice == AdChoice.MadeUp)
						Settings.SetAds(choice);
					else if (Settings.Ads != AdChoice.Real)
						ask();
					refresh();
				}, fontSize, tip);
				b.ToggleMode = true;
				b.SizeFlagsHorizontal = Control.SizeFlags.ExpandFill;
				row.AddChild(b);
				buttons.Add((b, choice));
			}
			row.TreeEntered += () => Settings.AdsChanged += refresh;
			row.TreeExiting += () => Settings.AdsChanged -= refresh;
			refresh();
			return row;
		}

		public static OptionButton LanguagePicker(int size = 14)
		{
			var o = new OptionButton
			{
				FocusMode = Control.FocusModeEnum.None,
				MouseDefaultCursorShape = Control.CursorShape.PointingHand,
			};
			o.AddThemeFontSizeOverride("font_size", size);
			o.TooltipText = Loc.T("Language");
			for (int i = 0; i < Loc.Languages.Length; i++)
			{
				o.AddItem(Loc.Languages[i].Item2, i);
				if (Loc.Languages[i].Item1 == Loc.Code)
					o.Selected = i;
			}
			o.ItemSelected += (long i) =>
			{
				Sfx.Play(Snd.UiClick, 0f);
				string code = Loc.Languages[i].Item1;
				Callable.From(() => Settings.SetLanguage(code)).CallDeferred();
			};
			o.GetPopup().AddThemeFontSizeOverride("font_size", size);
			return o;
		}

		public static HBoxContainer VolumeSlider(VolumeKind kind, string label, int fontSize = 14, float width = 84f)
		{
			var row = HBox(8);
			var l = Label(label, fontSize, Ink);
			l.CustomMinimumSize = new Vector2(width, 0f);
			row.AddChild(l);

			var s = new HSlider
			{
				MinValue = 0,
				MaxValue = 100,
				Step = 1,
				Value = Settings.Volume(kind) * 100f,
				FocusMode = Control.FocusModeEnum.None,
				SizeFlagsHorizontal = Control.SizeFlags.ExpandFill,
				SizeFlagsVertical = Control.SizeFlags.ShrinkCenter,
				MouseDefaultCursorShape = Control.CursorShape.PointingHand,
			};
			var track = Box(PaperDark, 4, 0, new Color("d9caa6"), 1);
			track.ContentMarginTop = track.ContentMarginBottom = 3f;
			s.AddThemeStyleboxOverride("slider", track);
			var filled = Box(ForestLight, 4, 0);
			filled.ContentMarginTop = filled.ContentMarginBottom = 3f;
			s.AddThemeStyleboxOverride("grabber_area", filled);
			s.AddThemeStyleboxOverride("grabber_area_highlight", filled);
			s.ValueChanged += v => Settings.SetVolume(kind, (float)v / 100f, false);
			s.DragEnded += _ =>
			{
				Settings.SetVolume(kind, (float)s.Value / 100f, true);
				Sfx.Play(Snd.UiClick, 0f);
			};
			row.AddChild(s);
			return row;
		}

		public static VBoxContainer VBox(int sep = 5)
		{
			var b = new VBoxContainer { MouseFilter = Control.MouseFilterEnum.Ignore };
			b.AddThemeConstantOverride("separation", sep);
			return b;
		}

		public static HBoxContainer HBox(int sep = 6)
		{
			var b = new HBoxContainer { MouseFilter = Control.MouseFilterEnum.Ignore };
			b.AddThemeConstantOverride("separation", sep);
			return b;
		}

		public static Control Spacer(float w = 0f, float h = 0f, bool expand = false)
		{
			var c = new Control { CustomMinimumSize = new Vector2(w, h), MouseFilter = Control.MouseFilterEnum.Ignore };
			if (expand)
				c.SizeFlagsHorizontal = Control.SizeFlags.ExpandFill;
			return c;
		}

		public static ProgressBar Bar(float value, Color fill, float width = 120f, float height = 12f)
		{
			var b = new ProgressBar
			{
				MinValue = 0,
				MaxValue = 100,
				Value = value,
				ShowPercentage = false,
				CustomMinimumSize = new Vector2(width, height),
				MouseFilter = Control.MouseFilterEnum.Ignore,
				SizeFlagsVertical = Control.SizeFlags.ShrinkCenter,
			};
			b.AddThemeStyleboxOverride("fill", Box(fill, 5, 0));
			return b;
		}

		public static PanelContainer Panel(Color? bg = null, int radius = 12, int pad = 12, int shadow = 8)
		{
			var p = new PanelContainer();
			if (bg is Color c)
				p.AddThemeStyleboxOverride("panel", Box(c, radius, pad, null, 0, shadow));
			return p;
		}

		/// <summary>The colour for a 0 to 100 mood or need value, on the same steps as the faces:
		/// good from 65, gold from 45, orange from 30 and bad below that.</summary>
		public static Color MoodColor(float v) => v >= 65f ? Good : v >= 45f ? Gold : v >= 30f ? Orange : Bad;

		/// <summary>Five stars, with a half star where the rating falls near the middle.</summary>
		public static string Stars(float rating)
		{
			int full = (int)MathF.Floor(rating + 0.25f);
			bool half = rating - full >= 0.25f && rating - full < 0.75f;
			var sb = new StringBuilder();
			for (int i = 0; i < 5; i++)
				sb.Append(i < full ? "★" : i == full && half ? "⯪" : "☆");
			return sb.ToString();
		}

		public static void Clear(Node n)
		{
			foreach (var child in n.GetChildren())
			{
				n.RemoveChild(child);
				child.QueueFree();
			}
		}
	}
}
