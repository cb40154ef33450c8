/*
 * Saves and restores block programs as XML. A ProgramSet built from the canvas turns each event
 * hat block or parentless comment block into a Program, flattening the stack below it into
 * ProgramItems. It keeps only the variables and lists that data blocks on the canvas have
 * selected. ProgramSetHelper writes the set with XmlSerializer, stamped as version 2, and reads
 * files back after rewriting older element names as plain text. LoadBlocksFromProgramSet then
 * rebuilds the blocks on a canvas, relinking parent, child and inside-block references, and merges
 * the saved variables and lists into the block parameters by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Speech.Synthesis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Xml;
using System.Xml.Serialization;

namespace ZalreVo
{
	/// <summary>
	/// XmlSerializer writes and reads a project through these public fields and the parameterless
	/// constructor.
	/// </summary>
	[Serializable]
	public class ProgramSet
	{
		public List<Program> ProgramList = new List<Program>();
		public List<VarList> Variables = new List<VarList>();
		public List<VarList> Lists = new List<VarList>();
		public List<Block> Displayed = new List<Block>();
		/// <summary>
		/// SaveProgram stamps 2 before writing, while OpenProgram reads the number from the raw XML
		/// text to choose which rewrites to apply.
		/// </summary>
		public int version = 0;

		public ProgramSet()
		{
		}

		/// <summary>
		/// Builds a whole-project set whose program names take the name as a prefix in the order
		/// matching blocks are found, e.g. "demo" gives "demoUnit0", then "demoUnit1". With a null
		/// canvas nothing is stored, not even variables or displayed blocks.
		/// </summary>
		public ProgramSet(string name, Canvas mainCanvas, List<Message> messageList, List<Variable> vars, List<OhList> ohlists, List<Block> displayed)
		{
			ProgramList.Clear();
			Variables.Clear();
			Lists.Clear();

			//find ones needed and save
			List<string> wantedVars = new List<string>();
			if (mainCanvas != null)
			{
				// Only direct children of the canvas are examined. Each is offered to AddForBlock,
				// and each data block contributes the name it has selected.
				foreach (UIElement uie in mainCanvas.Children)
				{
					AddForBlock(name + "Unit", uie, messageList);
					Block block = BlockHelper.GetBlock(uie);
					if (block != null)
					{
						if (block.BlockSetType == BlockSetType.Data)
						{
							BlockDataControl bdc = uie as BlockDataControl;
							wantedVars.Add(bdc.Selected);
						}
					}
				}

				//save vars
				foreach (Variable v in vars)
				{
					// Variables and lists that no data block on the canvas selects are dropped. A
					// variable is stored as a one-element value list.
					if (!wantedVars.Contains(v.Name))
						continue;
					List<string> values = new List<string>();
					values.Add(v.Value);
					Variables.Add(new VarList(v.Name, values));
				}

				//save lists
				foreach (OhList ol in ohlists)
				{
					if (!wantedVars.Contains(ol.Name))
						continue;
					Lists.Add(new VarList(ol.Name, ol.Items));
				}

				//save diplayed items
				foreach (Block block in displayed)
				{
					Displayed.Add(block);
				}
			}
		}

		/// <summary>
		/// Stores one block's stack under the name plus "Block" plus the program index, with no
		/// variables or lists.
		/// </summary>
		public ProgramSet(string name, UIElement uie, List<Message> messageList)
		{
			AddForBlock(name + "Block", uie, messageList);
		}

		/// <summary>
		/// Recreates the stored blocks on the canvas, then merges variables and lists into
		/// blockParameters by name: existing entries take the saved value and missing ones are
		/// added. Displayed blocks are appended to the caller's list.
		/// </summary>
		public void LoadBlocksFromProgramSet(Config config, Canvas canvas, BlockParameters blockParameters, List<Block> displayed)
		{
			UIElement parent;
			foreach (Program p in ProgramList) // Loop through Programs
			{
				// Each program starts a fresh stack, and every loaded item becomes the parent of
				// the next, so a saved sequence A, B, C is rebuilt with B under A and C under B.
				parent = null;
				foreach (ProgramItem pi in p.ProgramItemList)
				{
					parent = LoadBlocksFromProgramItem(config, pi, parent, canvas, blockParameters, true);
				}
			}

			//load variables
			foreach (VarList vl in Variables)
			{
				// Variable already exists
				Variable variable = blockParameters.Variables.Find(x => x.Name == vl.Name);
				// A variable saved with no values loads as an empty string.
				string value = string.Empty;
				if (vl.ValueList.Count > 0)
					value = vl.ValueList[0];
				if (variable == null)
				{
					variable = new Variable(vl.Name, value);
					blockParameters.Variables.Add(variable);
				}
				else
					variable.Value = value;
			}

			//load lists
			foreach (VarList vl in Lists)
			{
				// List already exists
				OhList ohl = blockParameters.Ohlists.Find(x => x.Name == vl.Name);
				if (ohl == null)
				{
					ohl = new OhList(vl.Name, vl.ValueList);
					blockParameters.Ohlists.Add(ohl);
				}
				else
					ohl.Items = vl.ValueList;
			}

			//load displayed
			foreach (Block block in Displayed)
				displayed.Add(block);

		}


		/// <summary>
		/// Appends the item for uie and then, by following child links, the item for each block
		/// below it, so a stack becomes a flat list. stackProtect grows by one per block: a chain
		/// of 1001 blocks passes, and the 1002nd call throws.
		/// </summary>
		private void AddProgramItems(UIElement uie, Program p, int stackProtect, List<Message> messageList)
		{
			if (stackProtect++ > 1000)
				throw new ApplicationException("StackAddProgramItems");

			// A block that yields no ProgramItem is skipped, but the walk still continues to its
			// child.
			ProgramItem pi = BlockHelper.GetProgramItemFromBlock(uie,messageList);
			if (pi != null)
				p.ProgramItemList.Add(pi);

			UIElement childBlock = BlockHelper.GetChildBlock(uie);
			if (childBlock != null)
				AddProgramItems(childBlock, p, stackProtect, messageList);	// recurse
		}

		/// <summary>
		/// This is one of a top block list.  Create a Program and call recursive function to add all child items
		/// </summary>
		/// <param name="uie"></param>
		private void AddForBlock(string name, UIElement uie, List<Message> messageList)
		{
			bool match = false;
			Block block = BlockHelper.GetBlock(uie);
			if (block != null)
			{
				// Only these event hat blocks, and comment blocks with no parent block, start a
				// program. Any other block is saved only as part of a stack below one of them.
				if (block.BlockSetType == BlockSetType.Events)
				{
					switch (block.BlockType)
					{
						case BlockType.WhenFlagClicked:
						case BlockType.WhenGenericKeyPressed:
						case BlockType.WhenIReceive:
						case BlockType.WhenWordHeard:
						case BlockType.RemoteControl:
							match = true;
							break;

						default:
							break;
					}
				}
				else if(block.BlockSetType == BlockSetType.Comment)
				{
					switch (block.BlockType)
					{
						case BlockType.Comment:
							if (BlockHelper.GetParentBlock(uie) == null)
								match = true;
							break;
						default:
							break;
					}
				}

				if (match)
				{
					Program p = new Program(name + (ProgramList.Count));
					int stackProtect = 0;
					AddProgramItems(uie, p, stackProtect, messageList);
					ProgramList.Add(p);
				}
			}
		}

		/// <summary>
		/// Creates the element for pi, attaches it under parent and onto the canvas, and returns it
		/// so the caller can chain the next item under it. When setChildOfParent is false, only the
		/// upward parent reference is set; this is used for the first block inside a control block,
		/// which the control block holds as an inside block rather than as its child.
		/// </summary>
		private UIElement LoadBlocksFromProgramItem(Config config, ProgramItem pi, UIElement parent, Canvas canvas, BlockParameters blockParameters, bool setChildOfParent)
		{
			UIElement uie = BlockHelper.GetBlockFromProgramItem(config, pi, canvas, blockParameters);
			BlockHelper.SetParentBlock(uie, parent);
			if (parent!=null && setChildOfParent)
				BlockHelper.SetChildBlock(parent, uie);
			canvas.Children.Add(uie);

			BlockControlControl bcc = uie as BlockControlControl;
			if (bcc != null)
			{
				//recurse if we have child block (a stack)
				UIElement thisOne = uie;
				int count = 0;
				foreach (ProgramItem pis in pi.ProgramItemList)
				{
					// Example: inner items X and Y give X with the control block as its parent,
					// recorded as TopInsideBlockControl, and then Y as the child of X.
					thisOne = LoadBlocksFromProgramItem(config, pis, thisOne, canvas, blockParameters, count != 0);
					if (count++ == 0)
						bcc.TopInsideBlockControl = thisOne;	// first one
				}

				//recurse if we have else child (a stack)
				thisOne = uie;
				count = 0;
				foreach (ProgramItem pis in pi.ProgramItemElseList)
				{
					thisOne = LoadBlocksFromProgramItem(config, pis, thisOne, canvas, blockParameters, count != 0);
					if (count++ == 0)
						bcc.BottomInsideBlockControl = thisOne;  // first one
				}

			}
			// Returns the control block itself rather than its last inner block, so the next outer
			// item is chained after the control block.
			return uie;
		}

	}

	/// <summary>
	/// The lowest level item.  States the block, it's location, and settings
	/// </summary>
	[Serializable]
	public class ProgramItem
	{
		public Block Block;
		public double Left = 0;
		public double Top = 0;
		public int ZIndex = 0;

		/// <summary>
		/// Holds the inner stack of a control block from top to bottom and is empty for other
		/// blocks. ProgramItemElseList holds the second inner stack.
		/// </summary>
		public List<ProgramItem> ProgramItemList = new List<ProgramItem>();
		public List<ProgramItem> ProgramItemElseList = new List<ProgramItem>();
		public string SayText = string.Empty;
		public string Extra = string.Empty;
		public string ListSelected = string.Empty;
		public object Value1 = null;
		public object Value2 = null;
		public object Value3 = null;

		public ProgramItem()
		{
		}

		public ProgramItem(double left, double top, int zindex, Block block, string listSelected, string extra, object value1, object value2, object value3)
		{
			Left = left;
			Top = top;
			ZIndex = zindex;
			Block = block;
			ListSelected = listSelected;
			Extra = extra;
			Value1 = value1;
			Value2 = value2;
			Value3 = value3;
		}
	}

	public class ProgramSetHelper
	{
		/// <summary>
		/// Returns one deserialized set per file. It returns null when the dialog is cancelled, and
		/// an empty list when a passed path does not exist. Without a path the user picks the
		/// files, and may pick several only when adding.
		/// </summary>
		public static List<ProgramSet> OpenProgram(Config config, string passedFilePathName, bool adding, bool fromDownloads)
		{
			List<string> fileList = new List<string>();
			List<ProgramSet> programList = new List<ProgramSet>();
			try
			{
				string filePathName = string.Empty;

				if (string.IsNullOrEmpty(passedFilePathName))
				{
					System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
					if (fromDownloads)
					{
						fileDialog.InitialDirectory = UtilsHelper.GetDownloadsPath();
						fileDialog.Filter = Translator.GetFormat1Text("{0} download files", "ZalreVo") + " (*.ohb, *.xml)|*.ohb;*.xml";
					}
					else
					{
						fileDialog.InitialDirectory = UtilsHelper.GetDataPath();
						fileDialog.Filter = Translator.GetText("xml files") + " (*.xml)|*.xml";
					}
					fileDialog.FilterIndex = 1;
					fileDialog.RestoreDirectory = true;

					if (adding)
						fileDialog.Multiselect = true;

					if (fileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
						return null;

					foreach (string fn in fileDialog.FileNames)
					{
						string file = fromDownloads ? CopyDownloadFile(fn) : fn;
						// An empty path from the copy step aborts the whole open.
						if (string.IsNullOrEmpty(file))
							throw new ApplicationException(Translator.GetFormat1Text("Downloaded file cannot be copied to {0} documents folder.", "ZalreVo"));
						fileList.Add(file);
					}
				}
				else if (File.Exists(passedFilePathName))
					fileList.Add(passedFilePathName);

				foreach (string fn in fileList)
				{
					// get any project updates
					XmlDocument xmlDoc = new XmlDocument();
					// With no XmlResolver, external entities and DTDs are not resolved. The text
					// is then upgraded before it is deserialized.
					xmlDoc.PreserveWhitespace = true;
					xmlDoc.XmlResolver = null;
					xmlDoc.Load(fn);
					string xml = xmlDoc.OuterXml;
					int version = 0;
					// Only the single character after the first version tag is parsed, e.g.
					// "<version>2</version>" gives 2. A missing tag leaves 0.
					int versionIndex = xml.IndexOf("<version>");
					if (versionIndex > 0)
					{
						// read any version number
						int v;
						if (Int32.TryParse(xml.Substring(versionIndex + "<version>".Length, 1), out v))
							version = v;
					}
					// if there was not a valid version number, then do any updates possibly needed for that original version
					if (version < 1)
					{
						// update any upated looks blocks
						xml = xml.Replace("<BlockSetType>Looks</BlockSetType>", "<BlockSetType>Speech</BlockSetType>");
						xml = xml.Replace("<BlockType>Viseme</BlockType>", "<BlockType>Speech</BlockType>");
						// update any using old viseme and saysecs syste
						xml = xml.Replace("<BlockType>SayForSecs</BlockType>", "<BlockType>Say</BlockType>");
					}
					// The passes are cumulative. A version 0 file gets both, a version 1 file gets
					// only the DefaultMotor to BlockDefault rename plus the repeated block type
					// renames, and a version 2 file gets none.
					if (version < 2)
					{

						// update any upated looks blocks
						xml = xml.Replace("<DefaultMotor", "<BlockDefault");
						xml = xml.Replace("</DefaultMotor", "</BlockDefault");

						xml = xml.Replace("<BlockType>Viseme</BlockType>", "<BlockType>Speech</BlockType>");
						xml = xml.Replace("<BlockType>SayForSecs</BlockType>", "<BlockType>Say</BlockType>");
					}

					StringReader sr = new StringReader(xml);
					using (sr)
					{
						XmlSerializer x = new XmlSerializer(typeof(ProgramSet));

						using (XmlTextReader reader = new XmlTextReader(sr))
						{
							reader.XmlResolver = null;
							programList.Add(x.Deserialize(reader) as ProgramSet);
							reader.Close();
						}
						sr.Close();
					}
					if (programList != null)
					{
						// Only a non-adding open updates the last and recent files. A non-adding
						// open handles one file at most, since multiselect is off.
						if (!adding)
						{
							config.LastFilePathName = fn;
							config.AddRecent(fn);
						}
					}
				}

			}
			catch (Exception ex)
			{
				// Any failure, including one from deserialization, is rethrown as one
				// ApplicationException whose message lists the exception and each inner exception
				// on separate lines.
				string message = ex.Message;
				for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
				{
					message += "\n" + inner.Message;
				}
				throw new ApplicationException(message);
			}
			return programList;
		}

		/// <summary>
		/// Returns false only when the user cancels the save prompt or the file dialog. True covers
		/// a saved file, a declined save and an empty project. autoSave suppresses both message
		/// boxes.
		/// </summary>
		public static bool SaveProgram(Config config, string filePathName, ProgramSet programSet, bool ask, bool saveAs, bool autoSave)
		{
			// make sure there is at least one entry used
			bool itemIsUsed = false;
			// A project counts as empty when no program holds any item.
			foreach (Program p in programSet.ProgramList)
			{
				if (p.ProgramItemList.Count > 0)
					itemIsUsed = true;
			}

			if (!itemIsUsed)
			{
				if (!ask && !autoSave)
					System.Windows.MessageBox.Show("There's nothing to save.  Try adding an event block");
				return true;
			}
			else
			{
				if (ask && !autoSave)
				{
					MessageBoxResult result = System.Windows.MessageBox.Show("Save the current project?", "Warning", MessageBoxButton.YesNoCancel);
					if (result == MessageBoxResult.Cancel)
						return false;
					if (result == MessageBoxResult.No)
						return true;
				}

				try
				{
					// Save As, or a project with no file yet, shows a dialog that starts in the
					// data folder, which is created first if missing.
					if (saveAs || string.IsNullOrEmpty(filePathName))
					{
						string dataPath = UtilsHelper.GetDataPath();

						if (!Directory.Exists(dataPath))
							Directory.CreateDirectory(dataPath);

						System.Windows.Forms.SaveFileDialog fileDialog = new System.Windows.Forms.SaveFileDialog();
						fileDialog.InitialDirectory = dataPath;
						fileDialog.FileName = Path.GetFileName(filePathName);
						fileDialog.Filter = Translator.GetText("xml files") + " (*.xml)|*.xml";
						fileDialog.FilterIndex = 1;
						fileDialog.RestoreDirectory = true;

						if (fileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
							return false;
						filePathName = fileDialog.FileName;
					}

					XmlDocument mainXmldoc = new XmlDocument();
					mainXmldoc.PreserveWhitespace = true;

					XmlSerializer serializer = new XmlSerializer(typeof(ProgramSet));
					using (MemoryStream memoryStream = new MemoryStream())
					{
						// Changes the caller's set to version 2 before writing, so reopening the
						// file applies none of the upgrades.
						programSet.version = 2;
						serializer.Serialize(memoryStream, programSet);
						memoryStream.Position = 0;
						mainXmldoc.Load(memoryStream);
						mainXmldoc.Save(filePathName);
						memoryStream.Close();
					}
					if (config != null)
					{
						config.LastFilePathName = filePathName;
						config.AddRecent(filePathName);
					}
				}
				catch (Exception ex)
				{
					string message = ex.Message;
					for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
					{
						message += "\n" + inner.Message;
					}
					throw new ApplicationException(message);
				}
			}
			return true;
		}

		public static string CopyDownloadFile(string filePathName)
		{
			return filePathName;
		}

		private static void HandleError(Exception ex)
		{
			LogHelper.LogError("sensorreadings", ex.Message, ex.StackTrace);
		}
	}
}
