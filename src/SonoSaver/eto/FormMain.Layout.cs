/*
 * Builds the window's menu and all page layouts; the body first shows the CSV options.
 */
using System;

using Eto.Drawing;
using Eto.Forms;

using SonoSaver.eto.Data;

namespace SonoSaver.eto
{
  public partial class FormMain : Form
  {
    void InitializeComponent()
    {
      ID = "FormMain";
      ClientSize = new Size(690, 500);
      MinimumSize = new Size(496, 420);
      Padding = m_space;
      Size sizeBtn = new Size(200, 40);

      ctrlInfo = new TextBox()//initialize textBox first (we want to be able to output messages as early as possible)
      {
        Text = "Info",
        Enabled = false,
        BackgroundColor = Colors.LightYellow,
        TextColor = Colors.Black,
      };

      Command quitCommand = new Command { ID = "m_menuItem_Quit", MenuText = "Quit", Shortcut = Application.Instance.CommonModifier | Keys.Q };
      quitCommand.Executed += (sender, e) => Application.Instance.Quit();

      Menu = new MenuBar
      {
        ApplicationItems =
        {
          m_menuItem_CheckUpdate,
          m_menuItem_AutoCheckUpdate
        },
        HelpItems =
        {
          m_menuItem_Feedback,
          m_menuItem_Website
        },
        QuitItem = quitCommand,
        AboutItem = m_menuItem_About
      };
      Menu.ApplicationMenu.ID = "m_menuItem_File";
      Menu.HelpMenu.ID = "m_menuItem_Help";

      ctrlLayoutNavigation = new StackLayout
      {
        Orientation = Orientation.Horizontal,
        Spacing = m_space,
        Items = { ctrlBtnHome, ctrlBtnReloadPlaylists, null, ctrlBtnBack, ctrlBtnNext}
      };

      ctrlSonosID = new TextBox
      {
        ReadOnly = true,
        BackgroundColor = Colors.Transparent,
        ShowBorder = false,
        TextAlignment = TextAlignment.Center
      };


      ctrlBtnScan.Size = ctrlBtnBackup.Size = ctrlBtnRestore.Size = ctrlBtnExport.Size = sizeBtn;


      //Home / Intro
      {
        ctrlGbRegistered = new GroupBox
        {
          ID = "ctrlGbRegistered",
          Padding = new Padding(m_space, m_space / 2),
          Text = "Licence",
          Content = new TableLayout
          {
            Spacing = new Size(m_space, m_space),
            Rows =
            {
              new TableRow
              (
                new Label { ID = "lblUserNameTo", Text = "Registered to:" },
                ctrlLinkBtnName
              ),
              new TableRow
              (
                new Label { ID = "lblSonosID", Text = "Sonos IDs:" },
                lblSonosID
              )
            }
          }
        };

        ctrlGbUnregistered = new GroupBox
        {
          ID = "ctrlGbUnregistered",
          Padding = new Padding(m_space, m_space / 2),
          Text = "Unregistered version",
          Content = new StackLayout
          {
            Orientation = Orientation.Horizontal,
            Items =
            {
              new StackLayoutItem
              {
                Expand = true,
                Control = new Label
                {
                  ID = "lblRegisterInfo",
                  Text = "Unregistered version is limited to 20 tracks per playlist.\nPlease register to backup and restore unlimited tracks per playlist."
                }
              },
              ctrlBtnRegister
            }
          }
        };

        if (Platform.IsWpf)
        {
          ctrlGbUnregistered.BackgroundColor = Colors.LightYellow;
        }

        ctrlLayoutHome = new StackLayout
        {
          VerticalContentAlignment = VerticalAlignment.Stretch,
          HorizontalContentAlignment = HorizontalAlignment.Stretch,
          Items =
          {
            new StackLayoutItem
            {
              Expand = true,//imitate TableLayoutRow.ScaleHeight
              Control = new TableLayout
              {
                Spacing = new Size(m_space, m_space),
                Rows =
                {
                  null,
                  new TableRow{ Cells = { null, new StackLayout { HorizontalContentAlignment = HorizontalAlignment.Stretch, Orientation = Orientation.Horizontal, Items = { null, ctrlLinkBtnConnected, null } }, null } },
                  new TableRow{ Cells = { null, lblSonosSystems, null } },
                  null,
                  new TableRow{ Cells = { null, ctrlSonosID, null } },
                  new TableRow{ Cells = { null, ctrlBtnScan, null } },
                  new TableRow{ Cells = { null, ctrlBtnBackup, null } },
                  new TableRow{ Cells = { null, ctrlBtnRestore, null } },
                  new TableRow{ Cells = { null, ctrlBtnExport, null } },
                  null,
                  null
                }
              }
            },
            ctrlGbRegistered,
            ctrlGbUnregistered
          }
        };
      }

      //Backup/Restore Definiton
      {
        ctrlPlaylists = new TreeGridView
        {
          ID = "ctrlPlaylists",
          ShowHeader = false,
          Columns =
          {
            new GridColumn { ID = "Selected", Editable = true, DataCell = new CheckBoxCell { Binding = Binding.Delegate<TreeGridItem, bool?>(r => { if (((DataSetSonos.PlaylistRow)r.Values[0]).IsSelectedNull()) return null; else return ((DataSetSonos.PlaylistRow)r.Values[0]).Selected; }, (r, v) => ((DataSetSonos.PlaylistRow)r.Values[0]).Selected = v.Value) } },
            new GridColumn { ID = "Name", DataCell = new TextBoxCell { Binding = Binding.Property((TreeGridItem r) => ((DataSetSonos.PlaylistRow)r.Values[0]).Name) } }
          }
        };

        ctrlLayoutBackupSelection = new TableLayout
        {
          Spacing = new Size(m_space, m_space),
          Rows =
          {
            ctrlPlaylists
          }
        };


        ctrlOverwriteWarning = new TextBox
        {
          Enabled = false,
          BackgroundColor = Colors.LightYellow,
          TextColor = Colors.Black,
          Visible = false
        };


        ctrlLayoutBackupLocation = new TableLayout
        {
          Spacing = new Size(m_space, m_space),
          Rows =
          {
            new Label(),
            ctrlFilePickerBackup,
            ctrlCheckBackupAppend,
            ctrlOverwriteWarning,
            null
          }
        };

        ctrlLayoutRestoreOptions = new TableLayout
        {
          Spacing = new Size(m_space, m_space),
          Rows =
          {
            new TableRow(
              new TableCell
              {
                ScaleWidth = true,
                Control = lblSystems
              },
              new StackLayout
              {
                Orientation = Orientation.Vertical,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Items = { ctrlSystems, null }//alignment top
              }),
            new TableRow(
              new TableCell
              {
                ScaleWidth = true,
                Control = new Label { ID = "lblZones", Text = "Room to use for restoring (playback will be stopped and the current queue cleared):", VerticalAlignment = VerticalAlignment.Center }
              },
              new StackLayout //alignment top
              {
                Orientation = Orientation.Vertical,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Items = { ctrlZones, null }//alignment top
              }),
            new TableRow(
              lblRestoreNameModes,
              new StackLayout //alignment top
              {
                Orientation = Orientation.Vertical,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Items = { ctrlRestoreNameModes, null }//alignment top
              })
          }
        };

        //Backup/Export Progress
        {
          ctrlBtnStartExport.Size
            = ctrlBtnStartRestore.Size
            = ctrlBtnStartBackup.Size
            = sizeBtn;
          ctrlLayoutProgress = new StackLayout
          {
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch,
            Spacing = m_space,
            Items =
            {
              ctrlLayoutRestoreOptions,
              new StackLayout
              {
                Orientation = Orientation.Horizontal,
                Items = { null, ctrlBtnStartBackup, ctrlBtnStartRestore, ctrlBtnStartExport, null }
              },
              ctrlProgressBar,
              new StackLayoutItem { Expand = true, Control = ctrlLog },
              new StackLayout
              {
                Spacing = m_space,
                Orientation = Orientation.Horizontal,
                VerticalContentAlignment = VerticalAlignment.Center,
                Items =
                {
                  ctrlCheckAutoSaveLog,
                  new StackLayoutItem { Expand = true, Control = ctrlFilePickerLogFolder },
                  ctrlBtnResetLog,
                  ctrlBtnSaveLog
                }
              }
            }
          };
        }

        //Restore Full
        {
          ctrlLayoutRestoreLocation = new TableLayout
          {
            Spacing = new Size(m_space, m_space),
            Rows =
            {
              new Label(),
              ctrlFilePickerRestore,
              null
            }
          };

          ctrlBackupContent = new TreeGridView
          {
            ShowHeader = false,
            Columns =
            {
              new GridColumn { ID = "Selected", Editable = true, DataCell = new CheckBoxCell { Binding = Binding.Delegate<TreeGridItem, bool?>(r => { if (((DataSetSonos.PlaylistRow)r.Values[0]).IsSelectedNull()) return null; else return ((DataSetSonos.PlaylistRow)r.Values[0]).Selected; }, (r, v) => ((DataSetSonos.PlaylistRow)r.Values[0]).Selected = v.Value) } },
              new GridColumn { ID = "Name", DataCell = new TextBoxCell { Binding = Binding.Property((TreeGridItem r) => ((DataSetSonos.PlaylistRow)r.Values[0]).Name) } }
            }
          };
        }
        ctrlLayoutRestoreSelection = new TableLayout
        {
          Spacing = new Size(m_space, m_space),
          Rows =
          {
            ctrlBackupContent
          }
        };
      }


      //Export definition
      {
        ctrlGbITunesInfo.Content = new StackLayout { Items = { new Label { ID = "lblITunesInfo", TextColor = Colors.Black, Text = "With the iTunes XML format you'll be able to transfer your playlists to Spotify using iTunes2Spotify, another app of mine. More infos here:"  }, ctrlLinkBtnITunes2Spotify } };


        ctrlLayoutExportOptions = new StackLayout
        {
          Orientation = Orientation.Vertical,
          Spacing = m_space,
          HorizontalContentAlignment = HorizontalAlignment.Stretch,
          Items =
          {
            new TableLayout
            {
              Spacing = new Size(m_space, m_space),
              Rows =
              {
                new TableRow
                (
                  lblExportFolder,
                  ctrlFilePickerExportFolder
                ),
                new TableRow
                (
                  lblExportType,
                  ctrlExportType
                ),
                new TableRow
                (
                  lblEncoding,
                  ctrlEncoding
                ),
                new TableRow
                (
                  lblNewline,
                  ctrlNewline
                ),
                new TableRow
                (
                  lblDirectorySeparator,
                  new StackLayout{ Orientation = Orientation.Horizontal,
                    Items = { ctrlDirectorySeparator }
                  }
                )
              }
            },
            ctrlCheckConvertToLocalPath,
            new StackLayout {
              Orientation = Orientation.Horizontal,
              VerticalContentAlignment = VerticalAlignment.Stretch,
              HorizontalContentAlignment = HorizontalAlignment.Stretch,
              Spacing = m_space,
              Items =
              {
                ctrlCheckConvertToSpotifyURL,
                new StackLayoutItem { Expand = true, Control = ctrlSpotifyURL }
              }
            },
            ctrlCheckExportOverwrite,
            ctrlGbITunesInfo
          }
        };

        GroupBox gbColumns = new GroupBox
        {
          ID = "gbColumns",
          Padding = m_space / 2,
          Text = "Available Columns",
          Content = ctrlColumns
        };
        ctrlGbColumnsSelected.Padding = m_space / 2;
        ctrlGbColumnsSelected.Content = ctrlColumnsSelected;

        ctrlColumnsSelected.Columns.Add(new GridColumn { ID = "columnOriginal", HeaderText = "Original Name", Editable = false, Sortable = false, DataCell = new TextBoxCell { Binding = Binding.Property((GridItem r) => r.Values[0].ToString()) } });
        ctrlColumnsSelected.Columns.Add(new GridColumn { ID = "columnAlias", HeaderText = "Export Name", Editable = true, Sortable = false, DataCell = new TextBoxCell { Binding = Binding.Delegate((GridItem r) => r.Values[1].ToString(), (r, v) => r.Values[1] = v) } });

        ctrlLayoutCsvOptions = new StackLayout
        {
          Orientation = Orientation.Vertical,
          Spacing = m_space,
          HorizontalContentAlignment = HorizontalAlignment.Stretch,
          Items =
          {
            new TableLayout
            {
              Spacing = new Size(m_space, m_space),
              Rows =
              {
                new TableRow
                (
                  lblCsvRecordSeparator,
                  ctrlCsvRecordSeparator,
                  ctrlCheckCsvWriteHeaderRow
                ),
                new TableRow
                (
                  lblCsvStringEnclosure,
                  ctrlCsvStringEnclosure,
                  ctrlCheckCsvEncloseStringsOnlyIfNecessary
                ),
                new TableRow
                (
                  lblCsvEscapeString,
                  new StackLayout
                  {
                    Orientation = Orientation.Vertical,
                    Spacing = 0,
                    Items = { new StackLayoutItem { Control = ctrlCsvEscapeString } }
                  },
                  new Label { ID = "lblCsvEscapeStringInfo", Text = "If a string value contains the string enclosure, the escape string is used to mark it.\nUsually, the same string is used for both.", VerticalAlignment = VerticalAlignment.Center }
                )

              }
            },
            new StackLayoutItem
            {
              Expand = true,
              Control = new StackLayout
              {
                Orientation = Orientation.Horizontal,
                Spacing = m_space,
                VerticalContentAlignment = VerticalAlignment.Stretch,
                Items =
                {
                  new StackLayoutItem { Expand = true, Control = gbColumns },
                  new StackLayout
                  {
                    Orientation = Orientation.Vertical,
                    Spacing = m_space,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                    Items = { null, ctrlBtnColumnAdd, ctrlBtnColumnRemove, ctrlBtnColumnUp, ctrlBtnColumnDown, null, null }
                  },
                  new StackLayoutItem { Expand = true, Control = ctrlGbColumnsSelected }
                }
              }
            }
          }
        };
      }


      ctrlLayoutBody = new StackLayout
      {
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        VerticalContentAlignment = VerticalAlignment.Stretch,
        Items =
        {
          ctrlLayoutCsvOptions
        }
      };

      Content = new TableLayout
      {
        Padding = m_space,
        Spacing = new Size(m_space, m_space),
        Rows =
        {
          ctrlLayoutNavigation,
          ctrlInfo,
          ctrlLayoutBody
        }
      };
    }
  }
}
