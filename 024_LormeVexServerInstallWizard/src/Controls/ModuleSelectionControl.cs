/*
 * Lists the PowerShell scripts under Install\Modules beneath Runtime.Path, searching subfolders as
 * well, and shows one checkbox per script, labelled with its file name. It reports the full paths
 * of the checked scripts. HasSelectableModules stays false when the folder is missing or holds no
 * .ps1 files.
 */
namespace LormeVexServer.Install.Wizard.Controls {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	using System.Windows.Forms;

	using LormeVexServer.Install.Common;

	public partial class ModuleSelectionControl : UserControl {
		/// <summary>
		/// Maps each generated checkbox to its script's full path; SelectedModules uses it to turn
		/// checked boxes back into paths.
		/// </summary>
		private Dictionary<CheckBox, string> _scriptPaths = new Dictionary<CheckBox, string>();

		public ModuleSelectionControl() {
			InitializeComponent();
			InitializeSelectableModules();
		}

		private void InitializeSelectableModules()
		{
			string scriptPath = Path.Combine(Runtime.Path, @"Install\Modules");

			if (Directory.Exists(scriptPath))
			{
				var scriptPaths = this.GetScriptFiles(scriptPath);

				foreach (var script in scriptPaths)
				{
					var scriptCheckbox = new CheckBox();
					scriptCheckbox.Text = Path.GetFileNameWithoutExtension(script);
					scriptCheckbox.Width = this.modulesPanel.Width;
					_scriptPaths[scriptCheckbox] = script;
					modulesPanel.Controls.Add(scriptCheckbox);
					this.HasSelectableModules = true;
				}
			}
		}

		/// <summary>
		/// Set true by InitializeSelectableModules as soon as any checkbox is added.
		/// </summary>
		public bool HasSelectableModules { get; private set; }

		/// <summary>
		/// Returns a FileList whose ToString puts a line break before each file name without
		/// extension. For example, "A\x.ps1" and "B\y.ps1" give a break, x, a break, y.
		/// </summary>
		public IList<string> SelectedModules {
			get
			{
				var modules = new FileList();
				foreach (var control in modulesPanel.Controls)
				{
					var cb = control as CheckBox;
					if(cb != null && cb.Checked)
					{
						string moduleScript = _scriptPaths[cb];
						modules.Add(moduleScript);							
					}
				}
				return modules;
			}

		}

		/// <summary>
		/// Yields this folder's .ps1 files, matched case-insensitively, then recurses into each
		/// subfolder in turn. The method is lazy, so the directories are read only while the caller
		/// enumerates.
		/// </summary>
		protected IEnumerable<string> GetScriptFiles(string path)
		{
			foreach(var f in Directory.GetFiles(path))
			{
				if(Path.GetExtension(f).Equals(".ps1", StringComparison.OrdinalIgnoreCase))
					yield return f;
			}
			foreach(var directory in Directory.GetDirectories(path))
			{
				foreach(var f in this.GetScriptFiles(directory))
				{
					yield return f;
				}
			}
		}

		private class FileList : List<string>
		{
			public override string ToString()
			{
				StringBuilder sb = new StringBuilder();

				foreach(var f in this)
				{
					sb.AppendLine().Append(Path.GetFileNameWithoutExtension(f));
				}
				return sb.ToString();
			}
		}

	}
}
