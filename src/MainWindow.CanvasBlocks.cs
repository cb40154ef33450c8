/*
 * Manages the program canvas of the main window: it loads program sets onto it, wires palette and
 * canvas block controls to the window's handlers, picks a drop target while a block is dragged,
 * copies and deletes block trees, clears the canvas, and fills web call, I2C and tip definitions
 * from XML files. OpenProgram calls ClearCanvas unless it is adding, then passes each newly loaded
 * block to InitTargetBlock. DuplicateBlock walks a block's linked blocks recursively and makes
 * each copy through CopyBlock, which also calls InitTargetBlock. BlockList, VariableList,
 * OhListList and DisplayBlockList are shared between the loading, wiring and clearing steps, and
 * the Fill methods append to WebcallList and I2CList and write load errors to textDebug.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using ZalreVo.Properties;

namespace ZalreVo
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Loads the program sets that ProgramSetHelper reads from filePathName, either replacing
		/// the current program or, when adding is set, placing them next to it. Any exception is
		/// passed to HandleError, which can leave a partly loaded canvas.
		/// </summary>
		private void OpenProgram(Config config, string filePathName, bool checkSave, bool adding, bool fromDownloads)
		{
			try
			{
				// A new program replaces the current one, so SaveProgram is offered first when
				// checkSave is set. A false result aborts before anything is stopped or cleared.
				// Adding keeps the current program and skips this.
				if (!adding && checkSave && !SaveProgram(false, false, true, false, null, MessageList, VariableList, OhListList, DisplayBlockList))
					return;

				// A null result leaves the machine, threads and canvas untouched.
				List<ProgramSet> programSets = ProgramSetHelper.OpenProgram(this.Config, filePathName, adding, fromDownloads);
				if (programSets != null)
				{
					// Running program threads are stopped before any block is removed or added.
					StopMachineAndAllProgramThreads(false);
					if (!adding)
					{
						// Only a replacing load clears overrides, sensor readings and the canvas;
						// ClearCanvas also empties the variable and list names and the display
						// blocks.
						ProgramModel.ClearOverrides();
						this.SensorReadings.Reset();
						ClearCanvas();
					}

					foreach (ProgramSet programSet in programSets)
					{
						List<Block> displayBlocks = new List<Block>();
						// A new BlockParameters object is built for each program set, collecting
						// the window's shared lists, the servo motors, the installed voices and
						// the sound and speech paths the blocks may refer to.
						BlockParameters parameters = new BlockParameters(this.Machine.ServoMotors, StopList, KeyList, RemoteControlNameList, InputList, TimeList, MessageList, VariableList, OhListList, ListPositions, WebcallList, I2CList, ColourList, LedList, CameraList, SpeechSynthesizer.GetInstalledVoices().ToList(), ProsodyList, UtilsHelper.GetSoundPath(), UtilsHelper.GetSpeechPath());
						int firstLoaded = programCanvas.Children.Count;
						programSet.LoadBlocksFromProgramSet(config, programCanvas, parameters, displayBlocks);

						// Only the blocks this load added are wired; those already on the canvas
						// have their handlers.
						for (int i = firstLoaded; i < programCanvas.Children.Count; i++)
						{
							UIElement element = programCanvas.Children[i];
							// NaN for left and top keeps the position that
							// LoadBlocksFromProgramSet gave the block.
							if (BlockHelper.GetBlock(element) != null)
								InitTargetBlock(element as UserControl, double.NaN, double.NaN);
						}

						// Display blocks are gathered by the load and shown only after every block
						// of the set is wired.
						foreach (Block block in displayBlocks)
							AddDisplayBlock(block, block.BlockDefault);

						// Runs once per program set and refreshes the sub-blocks for
						// CurrentBlockSetType.
						DisplaySubBlocks(this.Machine.ServoMotors, CurrentBlockSetType);
					}

					Title = GetTitle(true);
					// The text view is rebuilt from every block on the canvas, so an added program
					// shows up together with the existing one.
					textCode.Text = GetTextDescription(programCanvas.Children, MessageList);
					ResizeRequired = true;
				}
			}
			catch (Exception ex)
			{
				HandleError(ex);
			}
		}

		/// <summary>
		/// Sets up a palette block: it places it at left 4 and top 4 plus the given offset (top 30
		/// gives 34) and adds the drag-start and hover handlers. Depending on its set type, Help is
		/// attached for the eight listed types, the sensor show and hide events for Sensing and
		/// Data, AddData for Data and AddMessage for Events. Any other set type gets only the mouse
		/// handlers, as does a control whose class does not match its set type.
		/// </summary>
		private void InitSourceBlock(UserControl bc, double top)
		{
			try
			{
				bc.PreviewMouseDown += myBlock_SourceMouseDown;
				bc.MouseEnter += myBlock_SourceMouseEnter;
				bc.MouseLeave += myBlock_SourceMouseLeave;
				bc.SetValue(Canvas.LeftProperty, 4d);
				bc.SetValue(Canvas.TopProperty, 4d + top);

				Block block = BlockHelper.GetBlock(bc);
				if (block != null)
				{
					switch (block.BlockSetType)
					{
						case BlockSetType.Sensing:
							{
								BlockSensingControl control = bc as BlockSensingControl;
								if (control != null)
								{
									control.ShowSensor += myBlock_ShowSensor;
									control.HideSensor += myBlock_HideSensor;
									control.Help += myBlock_Help;
								}
								break;
							}
						case BlockSetType.Data:
							{
								BlockDataControl control = bc as BlockDataControl;
								if (control != null)
								{
									control.ShowSensor += myBlock_ShowSensor;
									control.HideSensor += myBlock_HideSensor;
									control.AddData += myBlock_AddData;
									control.Help += myBlock_Help;
								}
								break;
							}
						case BlockSetType.Events:
							{
								BlockEventsControl control = bc as BlockEventsControl;
								if (control != null)
								{
									control.AddMessage += myBlock_AddMessage;
									control.Help += myBlock_Help;
								}
								break;
							}
						case BlockSetType.Control:
							{
								BlockControlControl control = bc as BlockControlControl;
								if (control != null)
									control.Help += myBlock_Help;
								break;
							}
						case BlockSetType.Motion:
							{
								BlockMotionControl control = bc as BlockMotionControl;
								if (control != null)
									control.Help += myBlock_Help;
								break;
							}
						case BlockSetType.Operators:
							{
								BlockOperatorsControl control = bc as BlockOperatorsControl;
								if (control != null)
									control.Help += myBlock_Help;
								break;
							}
						case BlockSetType.Sound:
							{
								BlockSoundControl control = bc as BlockSoundControl;
								if (control != null)
									control.Help += myBlock_Help;
								break;
							}
						case BlockSetType.Speech:
							{
								BlockSpeechControl control = bc as BlockSpeechControl;
								if (control != null)
									control.Help += myBlock_Help;
								break;
							}
					}
				}
			}
			catch (Exception ex)
			{
				HandleError(ex);
			}
		}

		/// <summary>
		/// Sets up a block that sits on the program canvas, adding the mouse and capture handlers
		/// that drag it. The context actions depend on the set type: Comment blocks get only Delete
		/// and Duplicate, Events is the only set type that gets SaveBlock, and every other listed
		/// type gets Duplicate, Copy, Help, AddComment and Delete. Passing NaN for left or top
		/// keeps the current canvas position.
		/// </summary>
		private void InitTargetBlock(UserControl cntrl, double left, double top)
		{
			try
			{
				if (cntrl != null)
				{
					cntrl.PreviewMouseMove += myBlock_MouseMove;
					cntrl.PreviewMouseUp += myBlock_MouseUp;
					cntrl.LostMouseCapture += myBlock_LostMouseCapture;
					cntrl.GotMouseCapture += myBlock_GotMouseCapture;
					cntrl.PreviewMouseDown += myBlock_TargetMouseDown;

					Block block = BlockHelper.GetBlock(cntrl);
					if (block != null)
					{
						switch (block.BlockSetType)
						{
							case BlockSetType.Control:
								{
									BlockControlControl control = cntrl as BlockControlControl;
									control.Duplicate += myBlock_Duplicate;
									control.Copy += myBlock_Copy;
									control.Help += myBlock_Help;
									control.AddComment += myBlock_AddComment;
									control.Delete += myBlock_Delete;
									break;
								}
							case BlockSetType.Events:
								{
									BlockEventsControl control = cntrl as BlockEventsControl;
									control.Duplicate += myBlock_Duplicate;
									control.Copy += myBlock_Copy;
									control.SaveBlock += myBlock_SaveBlock;
									control.Help += myBlock_Help;
									control.AddComment += myBlock_AddComment;
									control.Delete += myBlock_Delete;
									break;
								}
							case BlockSetType.Motion:
								{
									BlockMotionControl control = cntrl as BlockMotionControl;
									control.Duplicate += myBlock_Duplicate;
									control.Copy += myBlock_Copy;
									control.Help += myBlock_Help;
									control.AddComment += myBlock_AddComment;
									control.Delete += myBlock_Delete;
									break;
								}
							case BlockSetType.Operators:
								{
									BlockOperatorsControl control = cntrl as BlockOperatorsControl;
									control.Duplicate += myBlock_Duplicate;
									control.Copy += myBlock_Copy;
									control.Help += myBlock_Help;
									control.AddComment += myBlock_AddComment;
									control.Delete += myBlock_Delete;
									break;
								}
							case BlockSetType.Sensing:
								{
									BlockSensingControl control = cntrl as BlockSensingControl;
									control.Duplicate += myBlock_Duplicate;
									control.Copy += myBlock_Copy;
									control.Help += myBlock_Help;
									control.AddComment += myBlock_AddComment;
									control.Delete += myBlock_Delete;
									break;
								}
							case BlockSetType.Sound:
								{
									BlockSoundControl control = cntrl as BlockSoundControl;
									control.AddComment += myBlock_AddComment;
									control.Delete += myBlock_Delete;
									control.Duplicate += myBlock_Duplicate;
									control.Copy += myBlock_Copy;
									control.Help += myBlock_Help;
									break;
								}
							case BlockSetType.Comment:
								{
									BlockCommentControl control = cntrl as BlockCommentControl;
									control.Delete += myBlock_Delete;
									control.Duplicate += myBlock_Duplicate;
									break;
								}
							case BlockSetType.Speech:
								{
									BlockSpeechControl control = cntrl as BlockSpeechControl;
									control.Duplicate += myBlock_Duplicate;
									control.Copy += myBlock_Copy;
									control.Help += myBlock_Help;
									control.AddComment += myBlock_AddComment;
									control.Delete += myBlock_Delete;
									break;
								}
							case BlockSetType.Data:
								{
									BlockDataControl control = cntrl as BlockDataControl;
									control.Duplicate += myBlock_Duplicate;
									control.Copy += myBlock_Copy;
									control.Help += myBlock_Help;
									control.AddComment += myBlock_AddComment;
									control.Delete += myBlock_Delete;

									// A Data block that uses a variable or a list makes sure
									// BlockList holds a generic block with the same Selected name.
									// The lookup stops duplicates, so two loaded blocks that both
									// use variable "x" add only one GenericVariable "x".
									switch (block.BlockType)
									{
										case BlockType.GenericVariable:
										case BlockType.GenericChangeVariable:
										case BlockType.GenericSetVariable:
											if (control != null && GetBlock(BlockList, BlockType.GenericVariable, control.Selected) == null)
												BlockList.Add(new Block(BlockSetType.Data, BlockType.GenericVariable, control.Selected));
											break;
										case BlockType.GenericAddToList:
										case BlockType.GenericDeleteOfList:
										case BlockType.GenericInsertAtOfList:
										case BlockType.GenericReplaceItemOfWithList:
										case BlockType.GenericItemOfList:
										case BlockType.GenericLengthOfList:
										case BlockType.GenericListContains:
											if (control != null && GetBlock(BlockList, BlockType.GenericList, control.Selected) == null)
												BlockList.Add(new Block(BlockSetType.Data, BlockType.GenericList, control.Selected));
											break;
									}
									break;
								}
						}
					}

					if (!double.IsNaN(left))
						Canvas.SetLeft(cntrl, left);
					if (!double.IsNaN(top))
						Canvas.SetTop(cntrl, top);
				}
			}
			catch (Exception ex)
			{
				HandleError(ex);
			}
		}

		/// <summary>
		/// Finds the block that the dragged sender is over at x and y. With done false it
		/// highlights that block, and with done true it joins the sender to it. The highlight is
		/// first cleared on every other block, so only the latest target stays highlighted.
		/// </summary>
		private void SetDraggedOver(UIElement sender, double x, double y, bool done)
		{
			try
			{
				List<UIElement> overElements = new List<UIElement>();
				List<OverInfo> overInfos = new List<OverInfo>();
				if (sender != null)
				{
					Block senderBlock = BlockHelper.GetBlock(sender);
					foreach (UIElement element in programCanvas.Children)
					{
						if (element == sender)
							continue;

						Block block = BlockHelper.GetBlock(element);
						if (block != null)
						{
							BlockHelper.ClearAllBlur(element, block);
							// GetDraggedOver returns null when the sender cannot join this element
							// at this point, and such an element is not a candidate.
							OverInfo overInfo = BlockHelper.GetDraggedOver(sender, senderBlock, element, x, y);
							if (overInfo != null)
							{
								overInfos.Add(overInfo);
								overElements.Add(element);
							}
						}
					}

					UIElement target = null;
					OverInfo targetInfo = null;
					// Top drops are preferred; the other candidates count only when no top-dropped
					// candidate was chosen. Because highest starts at 0 and the test is strict, a
					// candidate of hierarchy 0 is never picked, and on a tie the first one in
					// canvas order is kept. For example, a top drop of hierarchy 2 beats a non-top
					// drop of hierarchy 5.
					int highest = 0;
					for (int i = 0; i < overElements.Count; i++)
					{
						if (overInfos[i].IsTopDropped)
						{
							int hierarchy = BlockHelper.GetHierarchy(overElements[i]);
							if (hierarchy > highest)
							{
								highest = hierarchy;
								target = overElements[i];
								targetInfo = overInfos[i];
							}
						}
					}

					if (targetInfo == null)
					{
						// This runs only when no top-dropped candidate was chosen, so highest is
						// still 0 here.
						for (int i = 0; i < overElements.Count; i++)
						{
							if (!overInfos[i].IsTopDropped)
							{
								int hierarchy = BlockHelper.GetHierarchy(overElements[i]);
								if (hierarchy > highest)
								{
									highest = hierarchy;
									target = overElements[i];
									targetInfo = overInfos[i];
								}
							}
						}
					}

					if (done)
					{
						// When the drop finds no target, nothing is linked and the sender stays
						// where it was released.
						if (target != null)
						{
							BlockHelper.SetDraggedDone(sender, target, targetInfo);
							BlockHelper.SetBlur(targetInfo.Uie, targetInfo.Border, false);
						}
					}
					else if (targetInfo != null)
					{
						BlockHelper.SetBlur(targetInfo.Uie, targetInfo.Border, true);
					}
				}
			}
			catch (Exception ex)
			{
				HandleError(ex);
			}
		}

		/// <summary>
		/// Asks BlockHelper.GetUserControl for a new control built from objTarget, gives it the
		/// size of controlSource, adds it to the canvas and then wires and places it through
		/// InitTargetBlock. Returns null when no control could be made or an error was handled.
		/// </summary>
		private UIElement CopyBlock(Canvas canvas, object objTarget, UserControl controlSource, double startPosX, double startPosY)
		{
			try
			{
				UserControl copy = BlockHelper.GetUserControl(objTarget);
				if (copy != null)
				{
					copy.Width = controlSource.Width;
					copy.Height = controlSource.Height;
					canvas.Children.Add(copy);
					InitTargetBlock(copy, startPosX, startPosY);
				}
				return copy;
			}
			catch (Exception ex)
			{
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Copies a block together with its child, its top and bottom inside blocks, its left and
		/// right operators and its comment, recursing into each one and linking every copy both
		/// ways to its new parent. stackProtect is passed by value and counts depth along one path;
		/// past 1000 levels the exception is handled and null is returned, so the copy at that
		/// level is left out.
		/// </summary>
		public UIElement DuplicateBlock(object sender, int stackProtect, bool shift)
		{
			try
			{
				UIElement copy = null;
				if (stackProtect++ > 1000)
					throw new ApplicationException("StackDuplicateBlock");

				UIElement source = sender as UIElement;
				if (source != null && BlockHelper.GetBlock(source) != null)
				{
					// With shift set, every copy in the tree moves 20 up and 20 left, so a block
					// at (100, 80) is copied to (80, 60) and the nested copies keep their offsets
					// from it.
					copy = CopyBlock(programCanvas, sender, sender as UserControl, Canvas.GetLeft(source) - (shift ? 20 : 0), Canvas.GetTop(source) - (shift ? 20 : 0));
					if (copy == null)
						return null;

					UIElement child = BlockHelper.GetChildBlock(source);
					if (child != null)
					{
						// When a nested copy fails it is not linked, and the copied tree lacks
						// that branch.
						UIElement childCopy = DuplicateBlock(child, stackProtect, shift);
						if (childCopy != null)
						{
							BlockHelper.SetChildBlock(copy, childCopy);
							BlockHelper.SetParentBlock(childCopy, copy);
						}
					}

					UIElement topInside = BlockHelper.GetTopInsideBlock(source);
					if (topInside != null)
					{
						UIElement topInsideCopy = DuplicateBlock(topInside, stackProtect, shift);
						if (topInsideCopy != null)
						{
							BlockHelper.SetTopInsideBlock(copy, topInsideCopy);
							BlockHelper.SetParentBlock(topInsideCopy, copy);
						}
					}

					UIElement bottomInside = BlockHelper.GetBottomInsideBlock(source);
					if (bottomInside != null)
					{
						UIElement bottomInsideCopy = DuplicateBlock(bottomInside, stackProtect, shift);
						if (bottomInsideCopy != null)
						{
							BlockHelper.SetBottomInsideBlock(copy, bottomInsideCopy);
							BlockHelper.SetParentBlock(bottomInsideCopy, copy);
						}
					}

					UIElement leftOperator = BlockHelper.GetLeftOperatorBlock(source);
					if (leftOperator != null)
					{
						UIElement leftOperatorCopy = DuplicateBlock(leftOperator, stackProtect, shift);
						if (leftOperatorCopy != null)
						{
							BlockHelper.SetLeftOperatorBlock(copy, leftOperatorCopy);
							BlockHelper.SetParentBlock(leftOperatorCopy, copy);
						}
					}

					UIElement rightOperator = BlockHelper.GetRightOperatorBlock(source);
					if (rightOperator != null)
					{
						UIElement rightOperatorCopy = DuplicateBlock(rightOperator, stackProtect, shift);
						if (rightOperatorCopy != null)
						{
							BlockHelper.SetRightOperatorBlock(copy, rightOperatorCopy);
							BlockHelper.SetParentBlock(rightOperatorCopy, copy);
						}
					}

					UIElement comment = BlockHelper.GetCommentBlock(source);
					if (comment != null)
					{
						UIElement commentCopy = DuplicateBlock(comment, stackProtect, shift);
						if (commentCopy != null)
						{
							BlockHelper.SetCommentBlock(copy, commentCopy);
							BlockHelper.SetParentBlock(commentCopy, copy);
						}
					}

					BlockHelper.SetZIndex(programCanvas, copy, true);
				}
				return copy;
			}
			catch (Exception ex)
			{
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Removes a block from the canvas with its operator and child blocks, marks it edited and
		/// keeps it as LastDeleteBlock so that undelete can be enabled. Each BlockHelper walk gets
		/// its own depth counter starting at 0.
		/// </summary>
		public void DeleteBlock(object sender)
		{
			try
			{
				UserControl control = sender as UserControl;
				if (control != null)
				{
					UIElement element = control;
					Block block = BlockHelper.GetBlock(element);
					block.Edited = true;
					programCanvas.Children.Remove(control);
					int stackProtect = 0;
					BlockHelper.RemoveOperatorBlocks(element, programCanvas, stackProtect);
					stackProtect = 0;
					BlockHelper.RemoveChildBlocks(element, programCanvas, stackProtect);
					LastDeleteBlock = control;
					// When the block was attached to a parent, the kept block is moved 5 down (top
					// 100 becomes 105) and its operator and child blocks are placed again relative
					// to it.
					if (BlockHelper.RemoveFromParent(element, false))
					{
						ResizeRequired = true;
						double top = Canvas.GetTop(LastDeleteBlock) + 5d;
						stackProtect = 0;
						LastDeleteBlock.SetValue(Canvas.TopProperty, top);
						BlockHelper.RepositionOperatorBlocks(LastDeleteBlock, stackProtect);
						BlockHelper.RepositionChildBlocks(LastDeleteBlock, top, stackProtect);
					}
					MenuUndelete.IsEnabled = true;
				}
			}
			catch (Exception ex)
			{
				HandleError(ex);
			}
		}

		/// <summary>
		/// Creates a comment block at the parent's position plus offsetFromParent, so a parent at x
		/// 200 with offset (150, 0) puts the comment at x 350; the control also keeps the offset.
		/// The new control is returned, or null after an error.
		/// </summary>
		private UIElement AddComment(double xParent, double yParent, Point offsetFromParent)
		{
			try
			{
				Block block = new Block(BlockSetType.Comment, BlockType.Comment);
				BlockCommentControl commentControl = new BlockCommentControl(block, offsetFromParent);
				InitTargetBlock(commentControl, xParent + offsetFromParent.X, yParent + offsetFromParent.Y);
				programCanvas.Children.Add(commentControl);
				return commentControl;
			}
			catch (Exception ex)
			{
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Empties the canvas of blocks and text boxes, walking backwards so that removing an
		/// element does not shift the ones still to be visited. After that it clears the variable
		/// and list names, the GenericVariable and GenericList entries of BlockList and the display
		/// blocks, while the other BlockList entries stay.
		/// </summary>
		private void ClearCanvas()
		{
			try
			{
				for (int i = programCanvas.Children.Count - 1; i >= 0; i--)
				{
					UIElement element = programCanvas.Children[i];
					if (BlockHelper.GetBlock(element) != null)
						programCanvas.Children.Remove(element);

					TextBox textBox = element as TextBox;
					if (textBox != null)
					{
						Block block = textBox.Tag as Block;
						if (block != null && IsEditableBlock(block))
						{
							// Focus handlers are removed only from text boxes that show an
							// editable block, since only those had them added; every text box is
							// removed either way.
							textBox.GotFocus -= textBoxDisplay_GotFocus;
							textBox.LostFocus -= textBoxDisplay_LostFocus;
						}
						programCanvas.Children.Remove(element);
					}
				}

				VariableList.Clear();
				OhListList.Clear();

				for (int i = BlockList.Count - 1; i >= 0; i--)
				{
					if (BlockList[i].BlockSetType == BlockSetType.Data)
					{
						switch (BlockList[i].BlockType)
						{
							case BlockType.GenericVariable:
							case BlockType.GenericList:
								BlockList.RemoveAt(i);
								break;
						}
					}
				}

				DisplayBlockList.Clear();
			}
			catch (Exception ex)
			{
				HandleError(ex);
			}
		}

		/// <summary>
		/// Builds the window title as "ZalreVo v" followed by the entry assembly version, the
		/// translated "Demo Mode" text between spaces when DemoMode is on, and last the configured
		/// file path when includeFilename is set. On an error it returns an empty string.
		/// </summary>
		private string GetTitle(bool includeFilename)
		{
			try
			{
				return "ZalreVo v" + Assembly.GetEntryAssembly().GetName().Version + (DemoMode ? " " + Translator.GetText("Demo Mode") + " " : " ") + (includeFilename ? this.Config.LastFilePathName : string.Empty);
			}
			catch (Exception ex)
			{
				HandleError(ex);
				return string.Empty;
			}
		}

		/// <summary>
		/// Adds one WebCall to WebcallList for each Webcall element under Webcalls in the web call
		/// definitions file. An attribute that is missing gives an empty string, and any error text
		/// is written to textDebug, even when a document was returned.
		/// </summary>
		private void FillWebCalls()
		{
			try
			{
				string error = string.Empty;
				XmlDocument doc = XMLHelper.GetXMLDoc(Settings.Default.WebCallDefinitionsFile, UtilsHelper.GetDataPath(), UtilsHelper.GetApplicationPath(), out error);
				if (doc != null)
				{
					foreach (XmlElement node in doc.SelectNodes("//Webcalls/Webcall"))
					{
						string name = node.GetAttribute("Name");
						string url = node.GetAttribute("Url");
						string format = node.GetAttribute("Format");
						string property = node.GetAttribute("Property");
						string title = node.GetAttribute("Title");
						WebcallList.Add(new WebCall(name, url, format, property, title));
					}
				}
				if (!string.IsNullOrEmpty(error))
					textDebug.Text += "Webcall Load error is: " + error + "\n";
			}
			catch (Exception ex)
			{
				HandleError(ex);
			}
		}

		/// <summary>
		/// Reads the I2C definitions and adds one I2C to I2CList for each I2C element. Input,
		/// Bytes, Pos, Offset and Divisor fall back to 0 when they are missing or not integers.
		/// </summary>
		private void FillI2C()
		{
			try
			{
				string error = string.Empty;
				XmlDocument doc = XMLHelper.GetXMLDoc(Settings.Default.I2CDefinitionsFile, UtilsHelper.GetDataPath(), UtilsHelper.GetApplicationPath(), out error);
				if (doc != null)
				{
					foreach (XmlElement node in doc.SelectNodes("//I2Cs/I2C"))
					{
						string name = node.GetAttribute("Name");
						string start = node.GetAttribute("Start");
						string read = node.GetAttribute("Read");
						int input;
						if (!int.TryParse(node.GetAttribute("Input"), out input))
							input = 0;
						int bytes;
						if (!int.TryParse(node.GetAttribute("Bytes"), out bytes))
							bytes = 0;

						I2C i2c = new I2C(name, start, read, input, bytes);
						// Every child element becomes a result, whatever its element name.
						foreach (XmlElement resultNode in node.SelectNodes("*"))
						{
							string resultName = resultNode.GetAttribute("Name");
							int pos;
							if (!int.TryParse(resultNode.GetAttribute("Pos"), out pos))
								pos = 0;
							int offset;
							if (!int.TryParse(resultNode.GetAttribute("Offset"), out offset))
								offset = 0;
							int divisor;
							if (!int.TryParse(resultNode.GetAttribute("Divisor"), out divisor))
								divisor = 0;
							i2c.Results.Add(new I2CResult(resultName, pos, offset, divisor));
						}
						I2CList.Add(i2c);
					}
				}
				// Every error is logged, but one ending in "missing" is kept out of textDebug.
				if (!string.IsNullOrEmpty(error))
				{
					if (!error.EndsWith("missing"))
						textDebug.Text += "I2C Load error is: " + error + "\n";
					LogHelper.LogError("mainwindow", error, string.Empty);
				}
			}
			catch (Exception ex)
			{
				HandleError(ex);
			}
		}

		/// <summary>
		/// Fills the tip tabs from the tip definitions file. A language other than English first
		/// tries a file whose name ends in the language before the extension, for example
		/// "Tips.xml" with "French" gives "TipsFrench.xml". If that file is not loaded, it falls
		/// back to the default file, whose error then replaces the first one.
		/// </summary>
		private void FillTips()
		{
			try
			{
				string error = string.Empty;
				string language = this.Config.CurrentLanguage == "English" ? string.Empty : this.Config.CurrentLanguage;
				XmlDocument doc = null;
				if (!string.IsNullOrEmpty(language))
				{
					string fileName = Path.GetFileNameWithoutExtension(Settings.Default.TipDefinitionsFile) + language + Path.GetExtension(Settings.Default.TipDefinitionsFile);
					doc = XMLHelper.GetXMLDoc(fileName, UtilsHelper.GetDataPath(), UtilsHelper.GetApplicationPath(), out error);
				}
				if (doc == null)
					doc = XMLHelper.GetXMLDoc(Settings.Default.TipDefinitionsFile, UtilsHelper.GetDataPath(), UtilsHelper.GetApplicationPath(), out error);

				if (doc != null)
				{
					// Tips are matched in document order to the tab items named "tabTip1",
					// "tabTip2" and so on. A tip that has no matching tab is skipped, and only
					// tabs that receive a tip become visible.
					int tipNumber = 1;
					foreach (XmlElement node in doc.SelectNodes("//Tips/Tip"))
					{
						string name = node.GetAttribute("Name");
						string url = node.GetAttribute("Url");
						string program = node.GetAttribute("Program");
						string autostartText = node.GetAttribute("Autostart");
						bool autostart = false;
						// Convert.ToBoolean accepts "true" or "false" in any case. Other text
						// throws, which HandleError catches, so the tips after it are not loaded.
						if (!string.IsNullOrEmpty(autostartText))
							autostart = Convert.ToBoolean(autostartText);

						TipDefinition tip = new TipDefinition(name, url, program, autostart);
						foreach (Control item in tabTips.Items)
						{
							if (item.Name == "tabTip" + tipNumber)
							{
								TabItem tabItem = item as TabItem;
								tabItem.Header = name;
								tabItem.Tag = tip;
								tabItem.Visibility = Visibility.Visible;
								break;
							}
						}
						tipNumber++;
					}
				}
				if (!string.IsNullOrEmpty(error))
					textDebug.Text += "Tips Load error is: " + error + "\n";
			}
			catch (Exception ex)
			{
				HandleError(ex);
			}
		}
	}
}
