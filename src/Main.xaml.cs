namespace ZalreVo
{
	public partial class MainWindow : System.Windows.Window
	{
		private void OpenProgram(ZalreVo.Config config, string filePathName, bool checkSave, bool adding, bool fromDownloads)
		{
			try
			{
				// A new program replaces the current one, so SaveProgram is offered first when
				// checkSave is set. A false result aborts before anything is stopped or cleared.
				// Adding keeps the current program and skips this.
				if (!adding && checkSave && !SaveProgram(false, false, true, false, null, MessageList, VariableList, OhListList, DisplayBlockList))
					return;

				System.Collections.Generic.List<ZalreVo.ProgramSet> programSets = ZalreVo.ProgramSetHelper.OpenProgram(this.Config, filePathName, adding, fromDownloads);
				if (programSets != null)
				{
					// Running programs are stopped before any block is cleared or loaded.
					StopMachineAndAllProgramThreads(false);
					if (!adding)
					{
						// Overrides, sensor readings and the canvas are reset only when replacing
						// the program, never when adding to it.
						ProgramModel.ClearOverrides();
						this.SensorReadings.Reset();
						ClearCanvas();
					}

					foreach (ZalreVo.ProgramSet programSet in programSets)
					{
						System.Collections.Generic.List<ZalreVo.Block> displayBlocks = new System.Collections.Generic.List<ZalreVo.Block>();
						// A fresh parameter set is built for each program set, taking the lists as
						// they stand after the previous set loaded.
						ZalreVo.BlockParameters parameters = new ZalreVo.BlockParameters(this.Machine.ServoMotors, StopList, KeyList, RemoteControlNameList, InputList, TimeList, MessageList, VariableList, OhListList, ListPositions, WebcallList, I2CList, ColourList, LedList, CameraList, System.Linq.Enumerable.ToList(SpeechSynthesizer.GetInstalledVoices()), ProsodyList, ZalreVo.UtilsHelper.GetSoundPath(), ZalreVo.UtilsHelper.GetSpeechPath());
						int firstLoaded = programCanvas.Children.Count;
						programSet.LoadBlocksFromProgramSet(config, programCanvas, parameters, displayBlocks);

						// Only the blocks this load added are wired; those already on the canvas
						// have their handlers.
						for (int i = firstLoaded; i < programCanvas.Children.Count; i++)
						{
							System.Windows.UIElement element = programCanvas.Children[i];
							if (ZalreVo.BlockHelper.GetBlock(element) != null)
								InitTargetBlock(element as System.Windows.Controls.UserControl, double.NaN, double.NaN);
						}

						// Display blocks are added only after the canvas blocks are wired.
						foreach (ZalreVo.Block block in displayBlocks)
							AddDisplayBlock(block, block.BlockDefault);

						DisplaySubBlocks(this.Machine.ServoMotors, CurrentBlockSetType);
					}

					Title = GetTitle(true);
					// The text view is rebuilt from every block on the canvas, including blocks
					// from earlier program sets.
					textCode.Text = GetTextDescription(programCanvas.Children, MessageList);
					ResizeRequired = true;
				}
			}
			catch (System.Exception ex)
			{
				HandleError(ex);
			}
		}

		private void InitSourceBlock(System.Windows.Controls.UserControl bc, double top)
		{
			try
			{
				bc.PreviewMouseDown += myBlock_SourceMouseDown;
				bc.MouseEnter += myBlock_SourceMouseEnter;
				bc.MouseLeave += myBlock_SourceMouseLeave;
				// Palette blocks sit 4 in from the left, stacked down by the caller's top offset.
				bc.SetValue(System.Windows.Controls.Canvas.LeftProperty, 4d);
				bc.SetValue(System.Windows.Controls.Canvas.TopProperty, 4d + top);

				ZalreVo.Block block = ZalreVo.BlockHelper.GetBlock(bc);
				if (block != null)
				{
					switch (block.BlockSetType)
					{
						case ZalreVo.BlockSetType.Sensing:
							{
								ZalreVo.BlockSensingControl control = bc as ZalreVo.BlockSensingControl;
								if (control != null)
								{
									control.ShowSensor += myBlock_ShowSensor;
									control.HideSensor += myBlock_HideSensor;
									control.Help += myBlock_Help;
								}
								break;
							}
						case ZalreVo.BlockSetType.Data:
							{
								ZalreVo.BlockDataControl control = bc as ZalreVo.BlockDataControl;
								if (control != null)
								{
									control.ShowSensor += myBlock_ShowSensor;
									control.HideSensor += myBlock_HideSensor;
									control.AddData += myBlock_AddData;
									control.Help += myBlock_Help;
								}
								break;
							}
						case ZalreVo.BlockSetType.Events:
							{
								ZalreVo.BlockEventsControl control = bc as ZalreVo.BlockEventsControl;
								if (control != null)
								{
									control.AddMessage += myBlock_AddMessage;
									control.Help += myBlock_Help;
								}
								break;
							}
						case ZalreVo.BlockSetType.Control:
							{
								ZalreVo.BlockControlControl control = bc as ZalreVo.BlockControlControl;
								if (control != null)
									control.Help += myBlock_Help;
								break;
							}
						case ZalreVo.BlockSetType.Motion:
							{
								ZalreVo.BlockMotionControl control = bc as ZalreVo.BlockMotionControl;
								if (control != null)
									control.Help += myBlock_Help;
								break;
							}
						case ZalreVo.BlockSetType.Operators:
							{
								ZalreVo.BlockOperatorsControl control = bc as ZalreVo.BlockOperatorsControl;
								if (control != null)
									control.Help += myBlock_Help;
								break;
							}
						case ZalreVo.BlockSetType.Sound:
							{
								ZalreVo.BlockSoundControl control = bc as ZalreVo.BlockSoundControl;
								if (control != null)
									control.Help += myBlock_Help;
								break;
							}
						case ZalreVo.BlockSetType.Speech:
							{
								ZalreVo.BlockSpeechControl control = bc as ZalreVo.BlockSpeechControl;
								if (control != null)
									control.Help += myBlock_Help;
								break;
							}
					}
				}
			}
			catch (System.Exception ex)
			{
				HandleError(ex);
			}
		}

		private void InitTargetBlock(System.Windows.Controls.UserControl cntrl, double left, double top)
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

					ZalreVo.Block block = ZalreVo.BlockHelper.GetBlock(cntrl);
					if (block != null)
					{
						switch (block.BlockSetType)
						{
							case ZalreVo.BlockSetType.Control:
								{
									ZalreVo.BlockControlControl control = cntrl as ZalreVo.BlockControlControl;
									control.Duplicate += myBlock_Duplicate;
									control.Copy += myBlock_Copy;
									control.Help += myBlock_Help;
									control.AddComment += myBlock_AddComment;
									control.Delete += myBlock_Delete;
									break;
								}
							case ZalreVo.BlockSetType.Events:
								{
									ZalreVo.BlockEventsControl control = cntrl as ZalreVo.BlockEventsControl;
									control.Duplicate += myBlock_Duplicate;
									control.Copy += myBlock_Copy;
									control.SaveBlock += myBlock_SaveBlock;
									control.Help += myBlock_Help;
									control.AddComment += myBlock_AddComment;
									control.Delete += myBlock_Delete;
									break;
								}
							case ZalreVo.BlockSetType.Motion:
								{
									ZalreVo.BlockMotionControl control = cntrl as ZalreVo.BlockMotionControl;
									control.Duplicate += myBlock_Duplicate;
									control.Copy += myBlock_Copy;
									control.Help += myBlock_Help;
									control.AddComment += myBlock_AddComment;
									control.Delete += myBlock_Delete;
									break;
								}
							case ZalreVo.BlockSetType.Operators:
								{
									ZalreVo.BlockOperatorsControl control = cntrl as ZalreVo.BlockOperatorsControl;
									control.Duplicate += myBlock_Duplicate;
									control.Copy += myBlock_Copy;
									control.Help += myBlock_Help;
									control.AddComment += myBlock_AddComment;
									control.Delete += myBlock_Delete;
									break;
								}
							case ZalreVo.BlockSetType.Sensing:
								{
									ZalreVo.BlockSensingControl control = cntrl as ZalreVo.BlockSensingControl;
									control.Duplicate += myBlock_Duplicate;
									control.Copy += myBlock_Copy;
									control.Help += myBlock_Help;
									control.AddComment += myBlock_AddComment;
									control.Delete += myBlock_Delete;
									break;
								}
							case ZalreVo.BlockSetType.Sound:
								{
									ZalreVo.BlockSoundControl control = cntrl as ZalreVo.BlockSoundControl;
									control.AddComment += myBlock_AddComment;
									control.Delete += myBlock_Delete;
									control.Duplicate += myBlock_Duplicate;
									control.Copy += myBlock_Copy;
									control.Help += myBlock_Help;
									break;
								}
							case ZalreVo.BlockSetType.Comment:
								{
									ZalreVo.BlockCommentControl control = cntrl as ZalreVo.BlockCommentControl;
									control.Delete += myBlock_Delete;
									control.Duplicate += myBlock_Duplicate;
									break;
								}
							case ZalreVo.BlockSetType.Speech:
								{
									ZalreVo.BlockSpeechControl control = cntrl as ZalreVo.BlockSpeechControl;
									control.Duplicate += myBlock_Duplicate;
									control.Copy += myBlock_Copy;
									control.Help += myBlock_Help;
									control.AddComment += myBlock_AddComment;
									control.Delete += myBlock_Delete;
									break;
								}
							case ZalreVo.BlockSetType.Data:
								{
									ZalreVo.BlockDataControl control = cntrl as ZalreVo.BlockDataControl;
									control.Duplicate += myBlock_Duplicate;
									control.Copy += myBlock_Copy;
									control.Help += myBlock_Help;
									control.AddComment += myBlock_AddComment;
									control.Delete += myBlock_Delete;

									switch (block.BlockType)
									{
										case ZalreVo.BlockType.GenericVariable:
										case ZalreVo.BlockType.GenericChangeVariable:
										case ZalreVo.BlockType.GenericSetVariable:
											// Every variable named by a data block gets a single
											// GenericVariable entry in BlockList, keyed by its
											// selected name, so it appears only once however many
											// blocks use it.
											if (control != null && GetBlock(BlockList, ZalreVo.BlockType.GenericVariable, control.Selected) == null)
												BlockList.Add(new ZalreVo.Block(ZalreVo.BlockSetType.Data, ZalreVo.BlockType.GenericVariable, control.Selected));
											break;
										case ZalreVo.BlockType.GenericAddToList:
										case ZalreVo.BlockType.GenericDeleteOfList:
										case ZalreVo.BlockType.GenericInsertAtOfList:
										case ZalreVo.BlockType.GenericReplaceItemOfWithList:
										case ZalreVo.BlockType.GenericItemOfList:
										case ZalreVo.BlockType.GenericLengthOfList:
										case ZalreVo.BlockType.GenericListContains:
											// List operations register their list name as a
											// GenericList entry in the same way.
											if (control != null && GetBlock(BlockList, ZalreVo.BlockType.GenericList, control.Selected) == null)
												BlockList.Add(new ZalreVo.Block(ZalreVo.BlockSetType.Data, ZalreVo.BlockType.GenericList, control.Selected));
											break;
									}
									break;
								}
						}
					}

					// NaN means leave the current position untouched.
					if (!double.IsNaN(left))
						System.Windows.Controls.Canvas.SetLeft(cntrl, left);
					if (!double.IsNaN(top))
						System.Windows.Controls.Canvas.SetTop(cntrl, top);
				}
			}
			catch (System.Exception ex)
			{
				HandleError(ex);
			}
		}

		private void SetDraggedOver(System.Windows.UIElement sender, double x, double y, bool done)
		{
			try
			{
				System.Collections.Generic.List<System.Windows.UIElement> overElements = new System.Collections.Generic.List<System.Windows.UIElement>();
				System.Collections.Generic.List<ZalreVo.OverInfo> overInfos = new System.Collections.Generic.List<ZalreVo.OverInfo>();
				if (sender != null)
				{
					ZalreVo.Block senderBlock = ZalreVo.BlockHelper.GetBlock(sender);
					foreach (System.Windows.UIElement element in programCanvas.Children)
					{
						if (element == sender)
							continue;

						ZalreVo.Block block = ZalreVo.BlockHelper.GetBlock(element);
						if (block != null)
						{
							// Every other block's highlight is cleared on each call, so at most
							// one target shows as highlighted while dragging.
							ZalreVo.BlockHelper.ClearAllBlur(element, block);
							ZalreVo.OverInfo overInfo = ZalreVo.BlockHelper.GetDraggedOver(sender, senderBlock, element, x, y);
							if (overInfo != null)
							{
								overInfos.Add(overInfo);
								overElements.Add(element);
							}
						}
					}

					System.Windows.UIElement target = null;
					ZalreVo.OverInfo targetInfo = null;
					int highest = 0;
					// Drop targets flagged IsTopDropped win over any other target. Among them the
					// highest hierarchy wins, and on a tie the first one in canvas order stays
					// because the test is strict. A hierarchy of 0 never qualifies.
					for (int i = 0; i < overElements.Count; i++)
					{
						if (overInfos[i].IsTopDropped)
						{
							int hierarchy = ZalreVo.BlockHelper.GetHierarchy(overElements[i]);
							if (hierarchy > highest)
							{
								highest = hierarchy;
								target = overElements[i];
								targetInfo = overInfos[i];
							}
						}
					}

					// Only when no top-drop target was found does the second pass consider the
					// others. It starts from the same highest value.
					if (targetInfo == null)
					{
						for (int i = 0; i < overElements.Count; i++)
						{
							if (!overInfos[i].IsTopDropped)
							{
								int hierarchy = ZalreVo.BlockHelper.GetHierarchy(overElements[i]);
								if (hierarchy > highest)
								{
									highest = hierarchy;
									target = overElements[i];
									targetInfo = overInfos[i];
								}
							}
						}
					}

					// On the final drop the target is attached and its highlight removed. During a
					// drag it is only highlighted.
					if (done)
					{
						if (target != null)
						{
							ZalreVo.BlockHelper.SetDraggedDone(sender, target, targetInfo);
							ZalreVo.BlockHelper.SetBlur(targetInfo.Uie, targetInfo.Border, false);
						}
					}
					else if (targetInfo != null)
					{
						ZalreVo.BlockHelper.SetBlur(targetInfo.Uie, targetInfo.Border, true);
					}
				}
			}
			catch (System.Exception ex)
			{
				HandleError(ex);
			}
		}

		private System.Windows.UIElement CopyBlock(System.Windows.Controls.Canvas canvas, object objTarget, System.Windows.Controls.UserControl controlSource, double startPosX, double startPosY)
		{
			try
			{
				System.Windows.Controls.UserControl copy = ZalreVo.BlockHelper.GetUserControl(objTarget);
				if (copy != null)
				{
					// The copy takes the source's size before it is added and wired.
					copy.Width = controlSource.Width;
					copy.Height = controlSource.Height;
					canvas.Children.Add(copy);
					InitTargetBlock(copy, startPosX, startPosY);
				}
				return copy;
			}
			catch (System.Exception ex)
			{
				HandleError(ex);
				return null;
			}
		}

		public System.Windows.UIElement DuplicateBlock(object sender, int stackProtect, bool shift)
		{
			try
			{
				System.Windows.UIElement copy = null;
				// stackProtect is passed by value, so it counts nesting depth rather than total
				// blocks copied. A chain nested deeper than 1000 throws here, the catch below
				// turns that into null, and the parent then simply doesn't link that branch.
				if (stackProtect++ > 1000)
					throw new System.ApplicationException("StackDuplicateBlock");

				System.Windows.UIElement source = sender as System.Windows.UIElement;
				if (source != null && ZalreVo.BlockHelper.GetBlock(source) != null)
				{
					// With shift, the copy sits 20 up and 20 left of its source. Every nested
					// block recurses with the same shift, so the whole copied stack keeps its
					// layout.
					copy = CopyBlock(programCanvas, sender, sender as System.Windows.Controls.UserControl, System.Windows.Controls.Canvas.GetLeft(source) - (shift ? 20 : 0), System.Windows.Controls.Canvas.GetTop(source) - (shift ? 20 : 0));
					if (copy == null)
						return null;

					System.Windows.UIElement child = ZalreVo.BlockHelper.GetChildBlock(source);
					if (child != null)
					{
						System.Windows.UIElement childCopy = DuplicateBlock(child, stackProtect, shift);
						if (childCopy != null)
						{
							ZalreVo.BlockHelper.SetChildBlock(copy, childCopy);
							ZalreVo.BlockHelper.SetParentBlock(childCopy, copy);
						}
					}

					System.Windows.UIElement topInside = ZalreVo.BlockHelper.GetTopInsideBlock(source);
					if (topInside != null)
					{
						System.Windows.UIElement topInsideCopy = DuplicateBlock(topInside, stackProtect, shift);
						if (topInsideCopy != null)
						{
							ZalreVo.BlockHelper.SetTopInsideBlock(copy, topInsideCopy);
							ZalreVo.BlockHelper.SetParentBlock(topInsideCopy, copy);
						}
					}

					System.Windows.UIElement bottomInside = ZalreVo.BlockHelper.GetBottomInsideBlock(source);
					if (bottomInside != null)
					{
						System.Windows.UIElement bottomInsideCopy = DuplicateBlock(bottomInside, stackProtect, shift);
						if (bottomInsideCopy != null)
						{
							ZalreVo.BlockHelper.SetBottomInsideBlock(copy, bottomInsideCopy);
							ZalreVo.BlockHelper.SetParentBlock(bottomInsideCopy, copy);
						}
					}

					System.Windows.UIElement leftOperator = ZalreVo.BlockHelper.GetLeftOperatorBlock(source);
					if (leftOperator != null)
					{
						System.Windows.UIElement leftOperatorCopy = DuplicateBlock(leftOperator, stackProtect, shift);
						if (leftOperatorCopy != null)
						{
							ZalreVo.BlockHelper.SetLeftOperatorBlock(copy, leftOperatorCopy);
							ZalreVo.BlockHelper.SetParentBlock(leftOperatorCopy, copy);
						}
					}

					System.Windows.UIElement rightOperator = ZalreVo.BlockHelper.GetRightOperatorBlock(source);
					if (rightOperator != null)
					{
						System.Windows.UIElement rightOperatorCopy = DuplicateBlock(rightOperator, stackProtect, shift);
						if (rightOperatorCopy != null)
						{
							ZalreVo.BlockHelper.SetRightOperatorBlock(copy, rightOperatorCopy);
							ZalreVo.BlockHelper.SetParentBlock(rightOperatorCopy, copy);
						}
					}

					System.Windows.UIElement comment = ZalreVo.BlockHelper.GetCommentBlock(source);
					if (comment != null)
					{
						System.Windows.UIElement commentCopy = DuplicateBlock(comment, stackProtect, shift);
						if (commentCopy != null)
						{
							ZalreVo.BlockHelper.SetCommentBlock(copy, commentCopy);
							ZalreVo.BlockHelper.SetParentBlock(commentCopy, copy);
						}
					}

					// The copy is brought to the front so it is not hidden under existing blocks.
					ZalreVo.BlockHelper.SetZIndex(programCanvas, copy, true);
				}
				return copy;
			}
			catch (System.Exception ex)
			{
				HandleError(ex);
				return null;
			}
		}

		public void DeleteBlock(object sender)
		{
			try
			{
				System.Windows.Controls.UserControl control = sender as System.Windows.Controls.UserControl;
				if (control != null)
				{
					System.Windows.UIElement element = control;
					ZalreVo.Block block = ZalreVo.BlockHelper.GetBlock(element);
					// The block is marked Edited before removal.
					block.Edited = true;
					programCanvas.Children.Remove(control);
					int stackProtect = 0;
					// Operator and child blocks are removed from the canvas along with it. Each
					// removal starts its own depth count at zero.
					ZalreVo.BlockHelper.RemoveOperatorBlocks(element, programCanvas, stackProtect);
					stackProtect = 0;
					ZalreVo.BlockHelper.RemoveChildBlocks(element, programCanvas, stackProtect);
					// The deleted control is kept for undelete.
					LastDeleteBlock = control;
					// When the block had a parent, it is moved 5 below its old top, and its
					// operators and children are repositioned to match. That way an undelete
					// brings it back slightly offset rather than on top of the old slot.
					if (ZalreVo.BlockHelper.RemoveFromParent(element, false))
					{
						ResizeRequired = true;
						double top = System.Windows.Controls.Canvas.GetTop(LastDeleteBlock) + 5d;
						stackProtect = 0;
						LastDeleteBlock.SetValue(System.Windows.Controls.Canvas.TopProperty, top);
						ZalreVo.BlockHelper.RepositionOperatorBlocks(LastDeleteBlock, stackProtect);
						ZalreVo.BlockHelper.RepositionChildBlocks(LastDeleteBlock, top, stackProtect);
					}
					// The undelete menu stays enabled after any delete.
					MenuUndelete.IsEnabled = true;
				}
			}
			catch (System.Exception ex)
			{
				HandleError(ex);
			}
		}

		private System.Windows.UIElement AddComment(double xParent, double yParent, System.Windows.Point offsetFromParent)
		{
			try
			{
				ZalreVo.Block block = new ZalreVo.Block(ZalreVo.BlockSetType.Comment, ZalreVo.BlockType.Comment);
				ZalreVo.BlockCommentControl commentControl = new ZalreVo.BlockCommentControl(block, offsetFromParent);
				// The comment is placed at the parent's position plus its offset. The control also
				// keeps that offset, so it can follow the parent later.
				InitTargetBlock(commentControl, xParent + offsetFromParent.X, yParent + offsetFromParent.Y);
				programCanvas.Children.Add(commentControl);
				return commentControl;
			}
			catch (System.Exception ex)
			{
				HandleError(ex);
				return null;
			}
		}

		private void ClearCanvas()
		{
			try
			{
				// Iteration runs backwards because elements are removed from the collection inside
				// the loop.
				for (int i = programCanvas.Children.Count - 1; i >= 0; i--)
				{
					System.Windows.UIElement element = programCanvas.Children[i];
					if (ZalreVo.BlockHelper.GetBlock(element) != null)
						programCanvas.Children.Remove(element);

					// Every text box on the canvas is removed. Focus handlers are unhooked only
					// for those tagged with an editable block.
					System.Windows.Controls.TextBox textBox = element as System.Windows.Controls.TextBox;
					if (textBox != null)
					{
						ZalreVo.Block block = textBox.Tag as ZalreVo.Block;
						if (block != null && IsEditableBlock(block))
						{
							textBox.GotFocus -= textBoxDisplay_GotFocus;
							textBox.LostFocus -= textBoxDisplay_LostFocus;
						}
						programCanvas.Children.Remove(element);
					}
				}

				// Variable and list names, and their generic Data palette blocks, are cleared
				// here. Loading blocks re-registers the names it finds via InitTargetBlock.
				VariableList.Clear();
				OhListList.Clear();

				// Backwards for the same reason as above: RemoveAt shifts later indices.
				for (int i = BlockList.Count - 1; i >= 0; i--)
				{
					if (BlockList[i].BlockSetType == ZalreVo.BlockSetType.Data)
					{
						switch (BlockList[i].BlockType)
						{
							case ZalreVo.BlockType.GenericVariable:
							case ZalreVo.BlockType.GenericList:
								BlockList.RemoveAt(i);
								break;
						}
					}
				}

				DisplayBlockList.Clear();
			}
			catch (System.Exception ex)
			{
				HandleError(ex);
			}
		}

		private string GetTitle(bool includeFilename)
		{
			try
			{
				return "ZalreVo v" + System.Reflection.Assembly.GetEntryAssembly().GetName().Version + (DemoMode ? " " + ZalreVo.Translator.GetText("Demo Mode") + " " : " ") + (includeFilename ? this.Config.LastFilePathName : string.Empty);
			}
			catch (System.Exception ex)
			{
				HandleError(ex);
				return string.Empty;
			}
		}

		private void FillWebCalls()
		{
			try
			{
				string error = string.Empty;
				// A missing or unreadable file leaves doc null and reports through error. The list
				// then simply gains nothing.
				System.Xml.XmlDocument doc = ZalreVo.XMLHelper.GetXMLDoc(ZalreVo.Properties.Settings.Default.WebCallDefinitionsFile, ZalreVo.UtilsHelper.GetDataPath(), ZalreVo.UtilsHelper.GetApplicationPath(), out error);
				if (doc != null)
				{
					foreach (System.Xml.XmlElement node in doc.SelectNodes("//Webcalls/Webcall"))
					{
						string name = node.GetAttribute("Name");
						string url = node.GetAttribute("Url");
						string format = node.GetAttribute("Format");
						string property = node.GetAttribute("Property");
						string title = node.GetAttribute("Title");
						// Missing attributes come through as empty strings, not null.
						WebcallList.Add(new ZalreVo.WebCall(name, url, format, property, title));
					}
				}
				if (!string.IsNullOrEmpty(error))
					textDebug.Text += "Webcall Load error is: " + error + "\n";
			}
			catch (System.Exception ex)
			{
				HandleError(ex);
			}
		}

		private void FillI2C()
		{
			try
			{
				string error = string.Empty;
				System.Xml.XmlDocument doc = ZalreVo.XMLHelper.GetXMLDoc(ZalreVo.Properties.Settings.Default.I2CDefinitionsFile, ZalreVo.UtilsHelper.GetDataPath(), ZalreVo.UtilsHelper.GetApplicationPath(), out error);
				if (doc != null)
				{
					foreach (System.Xml.XmlElement node in doc.SelectNodes("//I2Cs/I2C"))
					{
						string name = node.GetAttribute("Name");
						string start = node.GetAttribute("Start");
						string read = node.GetAttribute("Read");
						int input;
						// Missing or non-numeric attributes fall back to 0, including Divisor.
						if (!int.TryParse(node.GetAttribute("Input"), out input))
							input = 0;
						int bytes;
						if (!int.TryParse(node.GetAttribute("Bytes"), out bytes))
							bytes = 0;

						ZalreVo.I2C i2c = new ZalreVo.I2C(name, start, read, input, bytes);
						// Every child element of an I2C node is read as a result entry.
						foreach (System.Xml.XmlElement resultNode in node.SelectNodes("*"))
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
							i2c.Results.Add(new ZalreVo.I2CResult(resultName, pos, offset, divisor));
						}
						I2CList.Add(i2c);
					}
				}
				if (!string.IsNullOrEmpty(error))
				{
					// Errors ending in "missing" are only logged, not shown in the debug box. All
					// errors are logged.
					if (!error.EndsWith("missing"))
						textDebug.Text += "I2C Load error is: " + error + "\n";
					ZalreVo.LogHelper.LogError("mainwindow", error, string.Empty);
				}
			}
			catch (System.Exception ex)
			{
				HandleError(ex);
			}
		}

		private void FillTips()
		{
			try
			{
				string error = string.Empty;
				// English uses the base tip file. Any other language first tries the base name
				// with the language appended before the extension. For example, Tips.xml and
				// French give TipsFrench.xml.
				string language = this.Config.CurrentLanguage == "English" ? string.Empty : this.Config.CurrentLanguage;
				System.Xml.XmlDocument doc = null;
				if (!string.IsNullOrEmpty(language))
				{
					string fileName = System.IO.Path.GetFileNameWithoutExtension(ZalreVo.Properties.Settings.Default.TipDefinitionsFile) + language + System.IO.Path.GetExtension(ZalreVo.Properties.Settings.Default.TipDefinitionsFile);
					doc = ZalreVo.XMLHelper.GetXMLDoc(fileName, ZalreVo.UtilsHelper.GetDataPath(), ZalreVo.UtilsHelper.GetApplicationPath(), out error);
				}
				// When the language file is absent, the base file is used. error then reflects
				// only the last attempt.
				if (doc == null)
					doc = ZalreVo.XMLHelper.GetXMLDoc(ZalreVo.Properties.Settings.Default.TipDefinitionsFile, ZalreVo.UtilsHelper.GetDataPath(), ZalreVo.UtilsHelper.GetApplicationPath(), out error);

				if (doc != null)
				{
					// Tips fill tabs named tabTip1, tabTip2 and so on, in document order. A tip
					// with no matching tab is dropped, but the numbering still advances.
					int tipNumber = 1;
					foreach (System.Xml.XmlElement node in doc.SelectNodes("//Tips/Tip"))
					{
						string name = node.GetAttribute("Name");
						string url = node.GetAttribute("Url");
						string program = node.GetAttribute("Program");
						string autostartText = node.GetAttribute("Autostart");
						bool autostart = false;
						// Convert.ToBoolean accepts only "true" or "false", ignoring case. Any
						// other text throws, which skips the remaining tips via the catch.
						if (!string.IsNullOrEmpty(autostartText))
							autostart = System.Convert.ToBoolean(autostartText);

						ZalreVo.TipDefinition tip = new ZalreVo.TipDefinition(name, url, program, autostart);
						foreach (System.Windows.Controls.Control item in tabTips.Items)
						{
							if (item.Name == "tabTip" + tipNumber)
							{
								System.Windows.Controls.TabItem tabItem = item as System.Windows.Controls.TabItem;
								tabItem.Header = name;
								tabItem.Tag = tip;
								// Tip tabs become visible only when a tip fills them.
								tabItem.Visibility = System.Windows.Visibility.Visible;
								break;
							}
						}
						tipNumber++;
					}
				}
				if (!string.IsNullOrEmpty(error))
					textDebug.Text += "Tips Load error is: " + error + "\n";
			}
			catch (System.Exception ex)
			{
				HandleError(ex);
			}
		}
	}
}
