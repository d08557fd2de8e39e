using System;
using System.Collections.Generic;
using Godot;

namespace CampingManager.UI
{
	/// <summary>Refresh actions for widgets that show live values; Run calls them all.</summary>
	public sealed class Binds
	{
		private readonly List<Action> _list = new List<Action>();

		public Label Text(Label l, Func<string> f)
		{
			_list.Add(() =>
			{
				string s = f();
				if (l.Text != s)
					l.Text = s;
			});
			return l;
		}

		public ProgressBar Bar(ProgressBar b, Func<float> f, Func<float, Color> color = null)
		{
			Color last = default;
			_list.Add(() =>
			{
				float v = f();
				b.Value = v;
				if (color == null)
					return;
				Color c = color(v);
				if (c == last)
					return;
				last = c;
				b.AddThemeStyleboxOverride("fill", Ui.Box(c, 5, 0));
			});
			return b;
		}

		public void Add(Action a) => _list.Add(a);

		public void Clear() => _list.Clear();

		public void Run()
		{
			foreach (var a in _list)
				a();
		}
	}
}
