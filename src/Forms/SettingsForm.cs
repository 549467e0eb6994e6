/*
 * Shows a borderless settings dialog that edits a LocalSettings instance and a SignageLibrary
 * loaded when the form is created. The constructor builds the navigation buttons, four pages and
 * the footer, then calls Select(0). Each control starts from the current settings value. Settings
 * change only when SaveAndClose copies every control back and saves. Media edits work differently:
 * adding, removing, reordering or changing an item saves the library at once, whether the dialog
 * ends with Save or Cancel. Tooltips are owner-drawn: SizeTip sets each tip's size and DrawTip
 * paints it, both with the same font.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using connect_kiosk.Backend;
using connect_kiosk.Branding;
namespace connect_kiosk.Forms{[System.ComponentModel.DesignerCategory("Code")]internal class SettingsForm:Form{private readonly LocalSettings _settings;private readonly SignageLibrary _library=SignageLibrary.Load();private readonly ToolTip _tips=new ToolTip();private readonly BackdropPanel _backdrop=new BackdropPanel{Dock=DockStyle.Fill};private readonly TitleBar _titleBar;private readonly List<PrinovioButton> _navButtons=new List<PrinovioButton>();private readonly List<Panel> _pages=new List<Panel>();private int _active;private readonly string[] _sections={"Rotation","Signage media","Signage playback","Display & startup"};
/// <summary>
/// These page controls are created in the Build*Page methods and read back in SaveAndClose, so they
/// are null until BuildPages has run.
/// </summary>
private PrinovioCheckBox _cycle,_showDash,_showGraph,_showSignage;private PrinovioNumeric _dashSeconds,_graphSeconds;
/// <summary>
/// _mediaList holds one MediaRow per library item and is rebuilt by RefreshMediaList. _mediaEmpty
/// lives inside it and survives each rebuild.
/// </summary>
private Panel _mediaList;private Label _mediaEmpty;
private PrinovioNumeric _imageSeconds,_fadeMs,_maxMinutes;
/// <summary>
/// Segment index 0 maps to the "cover" fit and index 1 to "contain", both when loading and when
/// saving.
/// </summary>
private PrinovioSegment _fit;
private PrinovioCheckBox _shuffle,_muted,_videoFull,_caption;
/// <summary>
/// Index 0 is "Main screen" and index i is Screen.AllScreens[i-1]. It is stored as SelectedIndex-1,
/// so the main screen is saved as -1.
/// </summary>
private PrinovioSegment _screen;
private PrinovioCheckBox _preventSleep,_lockExit,_rememberUser,_startWithWindows;
/// <summary>
/// TipPad is also used as a general spacing value in AddRow, AddHeading and the empty-list label,
/// so changing it shifts layout as well as tooltips.
/// </summary>
private const int TipMaxWidth=340,TipPad=12;
public SettingsForm(LocalSettings settings){_settings=settings;FormBorderStyle=FormBorderStyle.None;StartPosition=FormStartPosition.CenterParent;ClientSize=new Size(1040,740);BackColor=Theme.Bg;ShowInTaskbar=false;KeyPreview=true;DoubleBuffered=true;AllowDrop=true;
// With OwnerDraw on, the Popup handler must supply the tooltip size and the Draw handler paints
// the whole tip.
_tips.AutoPopDelay=20000;_tips.InitialDelay=350;_tips.ReshowDelay=120;_tips.ShowAlways=true;_tips.OwnerDraw=true;_tips.Popup+=SizeTip;_tips.Draw+=DrawTip;
// The backdrop fills the form and parents every other control, so the header is painted on it, not
// on the form.
Controls.Add(_backdrop);_backdrop.Paint+=PaintHeader;
_titleBar=new TitleBar{Text="PRINOVIO Connect Vantage – Settings",ShowMinimise=false};_titleBar.CloseClicked+=(s,e)=>Close();_backdrop.Controls.Add(_titleBar);
// Both lists must be filled before Select(0), which indexes _navButtons directly. Buttons and
// pages are created in the same section order, so index n matches on both.
BuildNav();BuildPages();BuildFooter();Select(0);
DragEnter+=OnMediaDragEnter;DragDrop+=OnMediaDragDrop;}
/// <summary>
/// Escape closes the dialog without running SaveAndClose, so no settings are written.
/// </summary>
protected override bool ProcessCmdKey(ref Message msg,Keys keyData){if(keyData==Keys.Escape){Close();return true;}return base.ProcessCmdKey(ref msg,keyData);}
/// <summary>
/// Paints the logo card, title, subtitle, ribbon and the divider at x=300, which separates the nav
/// column (x 36–280) from the pages (x 330 onward). The section title comes from _active, which is
/// why Select invalidates the backdrop.
/// </summary>
private void PaintHeader(object sender,PaintEventArgs e){var g=e.Graphics;g.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.AntiAlias;g.TextRenderingHint=System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
// The logo is clipped to the rounded path so its corners match the navy card. With no logo, only
// the card is drawn.
var box=new Rectangle(36,58,58,58);using(var p=Theme.RoundedRect(box,13)){using(var card=new SolidBrush(Theme.LogoNavy))g.FillPath(card,p);if(Assets.Logo!=null){g.SetClip(p);g.DrawImage(Assets.Logo,box);g.ResetClip();}}
Theme.Draw(g,"Settings",Theme.Display(19f,FontStyle.Bold),new Rectangle(110,56,500,30),Theme.Text,TextFormatFlags.VerticalCenter);
Theme.Draw(g,"How this screen behaves. Changes save when you press Save.",Theme.Body(9.5f),new Rectangle(112,88,620,24),Theme.Muted,TextFormatFlags.VerticalCenter);
Theme.PaintRibbon(g,new Rectangle(36,126,110,10));
using(var rule=new Pen(Theme.LineSoft))g.DrawLine(rule,300,150,300,668);
Theme.Draw(g,_sections[_active],Theme.Display(13f,FontStyle.Bold),new Rectangle(330,118,620,26),Theme.Brand2,TextFormatFlags.VerticalCenter);}
/// <summary>
/// Buttons start at y=152 and step by 50, giving 152, 202, 252 and 302 for the four sections. n
/// copies i so each lambda selects its own index.
/// </summary>
private void BuildNav(){int y=152;for(int i=0;i<_sections.Length;i++){int n=i;var b=new PrinovioButton{Text=_sections[i],Kind=PrinovioButtonKind.Subtle,Font=Theme.Display(9.5f,FontStyle.Bold),Bounds=new Rectangle(36,y,244,44)};b.Click+=(s,e)=>Select(n);_backdrop.Controls.Add(b);_navButtons.Add(b);y+=50;}}
private void BuildFooter(){var log=new PrinovioButton{Text="Open data folder",Kind=PrinovioButtonKind.Subtle,Font=Theme.Display(9f,FontStyle.Bold),Bounds=new Rectangle(36,676,176,40)};log.Click+=(s,e)=>OpenFolder(AppInfo.DataDirectory);Tip(log,"Opens the folder holding your settings, signage files and the log.\r\nSupport may ask you for the log file from here.");_backdrop.Controls.Add(log);
var cancel=new PrinovioButton{Text="Cancel",Kind=PrinovioButtonKind.Subtle,Font=Theme.Display(9.5f,FontStyle.Bold),Bounds=new Rectangle(700,676,140,40)};cancel.Click+=(s,e)=>{DialogResult=DialogResult.Cancel;Close();};Tip(cancel,"Close without keeping any changes you just made.");_backdrop.Controls.Add(cancel);
var save=new PrinovioButton{Text="Save",Kind=PrinovioButtonKind.Primary,Font=Theme.Display(9.5f,FontStyle.Bold),Bounds=new Rectangle(854,676,150,40)};save.Click+=(s,e)=>SaveAndClose();Tip(save,"Keep these settings. They take effect the next time the kiosk opens.");_backdrop.Controls.Add(save);}
/// <summary>
/// Highlights the chosen button, shows only its page and repaints the header title. index must be
/// between 0 and the section count minus 1.
/// </summary>
private void Select(int index){_active=index;for(int i=0;i<_navButtons.Count;i++)_navButtons[i].Kind=i==index?PrinovioButtonKind.Primary:PrinovioButtonKind.Subtle;
for(int i=0;i<_pages.Count;i++)_pages[i].Visible=i==index;_navButtons[index].Focus();_backdrop.Invalidate();}
/// <summary>
/// Every page shares the same 686×508 area at (330,152) and starts hidden. Its position in _pages
/// is its section index.
/// </summary>
private Panel NewPage(){var page=new Panel{Bounds=new Rectangle(330,152,686,508),BackColor=Color.Transparent,AutoScroll=true,Visible=false};Theme.UseDarkScrollbars(page);_backdrop.Controls.Add(page);_pages.Add(page);return page;}
/// <summary>
/// The media page must be built second, because the drag-drop handler calls Select(1) to show it.
/// </summary>
private void BuildPages(){BuildRotationPage(NewPage());BuildMediaPage(NewPage());BuildPlaybackPage(NewPage());BuildDisplayPage(NewPage());}
private void BuildRotationPage(Panel page){int y=0;
// Each page lays out top-down: y is passed through AddRow and AddHeading, which return the y for
// the next element.
_cycle=NewCheck("Rotate between pages",_settings.CyclePages);y=AddRow(page,y,_cycle,"With this off, the live dashboard stays on screen and nothing else is shown.","Turn this on to have the screen move between the dashboard, the energy graph and your own images.");
y=AddHeading(page,y,"Which pages to show");
_showDash=NewCheck("Live dashboard",_settings.ShowDashboard);y=AddRow(page,y,_showDash,"Your power flow diagram with live readings.","The main monitoring view. If you switch every page off, this one is shown anyway.");
_showGraph=NewCheck("Today's energy graph",_settings.ShowGraph);y=AddRow(page,y,_showGraph,"Grid use compared with solar generation for today.","A daily comparison of what you drew from the grid against what your solar generated.");
_showSignage=NewCheck("Signage (your images and videos)",_settings.ShowSignage);y=AddRow(page,y,_showSignage,"Your own photos and videos, full screen. Add them under Signage media.","Shows the pictures and videos you add. Skipped automatically if you haven't added any.");
y=AddHeading(page,y,"How long each page stays up");
// Both page durations accept 5 to 3600 seconds.
_dashSeconds=NewNumeric(_settings.DashboardSeconds,5,3600,"seconds");y=AddRow(page,y,_dashSeconds,"Seconds on the live dashboard before moving on.","45 seconds suits most sites. Longer if people watch the readings; shorter to see more variety.","Live dashboard");
_graphSeconds=NewNumeric(_settings.GraphSeconds,5,3600,"seconds");y=AddRow(page,y,_graphSeconds,"Seconds on the energy graph before moving on.","The graph is read at a glance, so it usually needs less time than the dashboard.","Energy graph");
AddNote(page,ref y,"Signage runs until it has shown every item once, then hands over automatically — so a video is never cut off part way.");}
private void BuildMediaPage(Panel page){int y=0;
var add=new PrinovioButton{Text="Add photos or videos…",Kind=PrinovioButtonKind.Primary,Font=Theme.Display(9.5f,FontStyle.Bold),Bounds=new Rectangle(0,y,240,44)};add.Click+=(s,e)=>PickMedia();Tip(add,"Choose images (JPG, PNG, GIF, BMP, WEBP) or videos (MP4, WEBM, MOV).\r\nYou can also drag files straight onto this window.");page.Controls.Add(add);y+=56;
AddNote(page,ref y,"Files are copied into Vantage's own folder, so the kiosk keeps working even if you later move or delete the originals. Use the arrows on each item to set the order.");
// The list takes the page height left below the button and note. For example, if y is 120, it gets
// 508-120-8 = 380 pixels.
_mediaList=new Panel{Bounds=new Rectangle(0,y,660,508-y-8),BackColor=Color.Transparent,AutoScroll=true};Theme.UseDarkScrollbars(_mediaList);page.Controls.Add(_mediaList);
_mediaEmpty=new Label{Text="Nothing added yet.\r\nUse the button above, or drag photos and videos onto this window.",Font=Theme.Body(10f),ForeColor=Theme.Faint,BackColor=Color.Transparent,AutoSize=true,Location=new Point(4,TipPad)};_mediaList.Controls.Add(_mediaEmpty);
RefreshMediaList();}
private void BuildPlaybackPage(Panel page){int y=0;
// Photo time accepts 2 to 600 seconds. Each MediaRow receives this setting as its default.
_imageSeconds=NewNumeric(_settings.SignageImageSeconds,2,600,"seconds");y=AddRow(page,y,_imageSeconds,"How long each photo stays on screen.","8 seconds reads comfortably from across a room. Each picture can override this in the media list.","Each photo shows for");
_videoFull=NewCheck("Play videos all the way through",_settings.SignageVideoFull);y=AddRow(page,y,_videoFull,"Off means videos are cut at the photo time above.","Leave this on unless you have long videos you only want a glimpse of.");
_muted=NewCheck("Mute video sound",_settings.SignageMuted);y=AddRow(page,y,_muted,"Recommended. A wall display that suddenly makes noise is rarely welcome.","Most kiosk screens have no speakers anyway. Switch off only if you want sound.");
_shuffle=NewCheck("Shuffle the order",_settings.SignageShuffle);y=AddRow(page,y,_shuffle,"Off shows your items in the order you arranged them.","Useful when you have many pictures and don't want the same one first every time.");
_caption=NewCheck("Show site name and clock",_settings.SignageShowCaption);y=AddRow(page,y,_caption,"A small strip across the bottom of the picture.","Handy on a reception screen so visitors know which site they're looking at.");
y=AddHeading(page,y,"Appearance");
// Any stored SignageFit value other than "contain" shows as Fill.
_fit=new PrinovioSegment{Options=new[]{"Fill the screen","Fit the whole picture"},SelectedIndex=_settings.SignageFit=="contain"?1:0,Size=new Size(340,42)};y=AddRow(page,y,_fit,"Fill crops the edges to leave no borders. Fit shows everything, with bars if the shape differs.","Fill looks best for photos taken on the same shape screen. Fit is safer for posters and logos.","Picture size");
_fadeMs=NewNumeric(_settings.SignageFadeMs,0,5000,"ms");y=AddRow(page,y,_fadeMs,"Crossfade length between items, in milliseconds. 0 is an instant change.","900 is a gentle fade. Lower it for a snappier feel, raise it for a calmer one.","Fade between items");
// The limit is stored in seconds but edited in whole minutes. 150 seconds shows as 2 (integer
// division), and 30 seconds gives 0, which is raised to 1. On save the minutes are multiplied by
// 60, so 150 seconds becomes 120.
_maxMinutes=NewNumeric(Math.Max(1,_settings.SignageMaxSeconds/60),1,120,"minutes");y=AddRow(page,y,_maxMinutes,"Safety limit. Signage normally hands over on its own after one full pass.","Only matters if a video stalls. It stops the screen getting stuck on signage.","Never stay longer than");
}
private void BuildDisplayPage(Panel page){int y=0;
// One choice is added per attached monitor, labelled with its pixel size, after the "Main screen"
// entry.
var screens=Screen.AllScreens;var choices=new List<string>{"Main screen"};for(int i=0;i<screens.Length;i++)choices.Add("Screen "+(i+1)+" ("+screens[i].Bounds.Width+"×"+screens[i].Bounds.Height+")");
// A stored screen index still in range k selects entry k+1. Anything else, such as -1 or a monitor
// that is no longer attached, falls back to Main screen. Width grows 130 per choice: 3 choices
// give 540, and 4 or more are capped at 640.
_screen=new PrinovioSegment{Options=choices.ToArray(),SelectedIndex=(_settings.KioskScreen>=0&&_settings.KioskScreen<screens.Length)?_settings.KioskScreen+1:0,Size=new Size(Math.Min(640,150+choices.Count*130),42)};
y=AddRow(page,y,_screen,"Which monitor the kiosk fills. Main screen is right for a single-screen PC.","Choose a numbered screen only if this PC drives more than one display and the kiosk should be on a particular one.","Show the kiosk on");
_preventSleep=NewCheck("Keep the screen awake",_settings.PreventSleep);y=AddRow(page,y,_preventSleep,"Stops Windows blanking or sleeping while the kiosk is up.","Leave on for a wall display. Turning it off lets the PC sleep as normal.");
_lockExit=NewCheck("Ask for the password to leave kiosk mode",_settings.LockKioskExit);y=AddRow(page,y,_lockExit,"Stops a passer-by closing the display back to the Windows desktop.","Recommended for any screen the public can reach. You'll still be asked for the signed-in user's password to get out.");
_rememberUser=NewCheck("Remember the sign-in and open the dashboard automatically",_settings.RememberUsername);y=AddRow(page,y,_rememberUser,"After a restart or power cut the screen goes straight back to the dashboard.","The password is stored encrypted for this Windows user on this PC only. Untick to forget it. Hold Shift while Vantage starts to skip the automatic open once.");
y=AddHeading(page,y,"Start with Windows");
// This checkbox reflects the current startup registration, not a value in LocalSettings.
_startWithWindows=NewCheck("Open Vantage automatically when this PC starts",StartupRegistration.IsEnabled);y=AddRow(page,y,_startWithWindows,"So an unattended screen comes back on its own after a power cut or an update.","This adds Vantage to this Windows user's startup list. It needs no administrator rights and you can switch it off here at any time.");
AddNote(page,ref y,"With the sign-in remembered (above), Vantage opens the dashboard by itself as soon as it can reach the PRINOVIO server. Otherwise it waits at the sign-in screen.");}
/// <summary>
/// Adds an optional bold label, the control with its tooltip, a unit suffix for numeric controls,
/// then a wrapped help line. It returns the y below the help text plus a 20-pixel gap.
/// </summary>
private int AddRow(Panel page,int y,Control control,string description,string tip,string label=null){
if(label!=null){var l=new Label{Text=label,Font=Theme.Display(9.5f,FontStyle.Bold),ForeColor=Theme.Text,BackColor=Color.Transparent,UseMnemonic=false,AutoSize=true,Location=new Point(0,y)};
page.Controls.Add(l);y+=l.PreferredHeight+6;}
control.Location=new Point(0,y);page.Controls.Add(control);Tip(control,tip);
// The suffix sits TipPad to the right and is centred on an assumed 20-pixel text height. For a
// 42-pixel numeric control the offset is (42-20)/2 = 11.
var nu=control as PrinovioNumeric;if(nu!=null&&!string.IsNullOrEmpty(nu.Suffix)){var s=new Label{Text=nu.Suffix,Font=Theme.Body(10f),ForeColor=Theme.Muted,BackColor=Color.Transparent,UseMnemonic=false,AutoSize=true,Location=new Point(control.Right+TipPad,y+(control.Height-20)/2)};page.Controls.Add(s);}
y+=control.Height+4;
var help=new Label{Text=description,Font=Theme.Body(9f),ForeColor=Theme.Faint,BackColor=Color.Transparent,UseMnemonic=false,AutoSize=true,MaximumSize=new Size(630,0),Location=new Point(2,y)};page.Controls.Add(help);
return y+help.PreferredHeight+20;}
/// <summary>
/// Adds 8 pixels above the heading and TipPad below it, then returns the next y.
/// </summary>
private int AddHeading(Panel page,int y,string text){y+=8;var l=new Label{Text=text.ToUpperInvariant(),Font=Theme.Display(8.5f,FontStyle.Bold),ForeColor=Theme.Brand2,BackColor=Color.Transparent,UseMnemonic=false,AutoSize=true,Location=new Point(0,y)};page.Controls.Add(l);return y+l.PreferredHeight+TipPad;}
/// <summary>
/// Unlike AddRow and AddHeading, this advances the caller's y through ref instead of returning it.
/// </summary>
private void AddNote(Panel page,ref int y,string text){var l=new Label{Text=text,Font=Theme.Body(9f),ForeColor=Theme.Muted,BackColor=Color.Transparent,UseMnemonic=false,AutoSize=true,MaximumSize=new Size(630,0),Location=new Point(0,y+4)};page.Controls.Add(l);y+=l.PreferredHeight+20;}
private PrinovioCheckBox NewCheck(string text,bool value){return new PrinovioCheckBox{Text=text,Checked=value,Size=new Size(620,26)};}
/// <summary>
/// Object initializers run in order, so Value is assigned after Minimum and Maximum are set.
/// </summary>
private PrinovioNumeric NewNumeric(int value,int min,int max,string suffix){return new PrinovioNumeric{Minimum=min,Maximum=max,Suffix=suffix,Size=new Size(160,42),Value=value};}
/// <summary>
/// Measures the tip text wrapped at 340 pixels and adds TipPad on every side. For example, text
/// measuring 300×40 gives a 324×64 tooltip.
/// </summary>
private void SizeTip(object sender,PopupEventArgs e){var s=TextRenderer.MeasureText(_tips.GetToolTip(e.AssociatedControl)??"",TipFont,new Size(TipMaxWidth,int.MaxValue),TextFormatFlags.WordBreak);e.ToolTipSize=new Size(s.Width+TipPad*2,s.Height+TipPad*2);}
private void DrawTip(object sender,DrawToolTipEventArgs e){var g=e.Graphics;g.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.AntiAlias;g.TextRenderingHint=System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
// The rectangle is one pixel smaller so the outline's right and bottom edges stay inside the drawn
// area.
var b=new Rectangle(0,0,e.Bounds.Width-1,e.Bounds.Height-1);
using(var p=Theme.RoundedRect(b,9)){using(var fill=new SolidBrush(Theme.CardHi))g.FillPath(fill,p);using(var edge=new Pen(Theme.Line))g.DrawPath(edge,p);}
// A thin accent bar runs down the left edge, inset 9 pixels from the top and bottom.
using(var bar=new SolidBrush(Theme.Brand2))using(var r=Theme.RoundedRect(new Rectangle(5,TipPad-3,3,b.Height-18),2))g.FillPath(bar,r);
// The text area matches the padding used by SizeTip, shifted 4 pixels right to clear the accent
// bar.
Theme.Draw(g,e.ToolTipText,TipFont,new Rectangle(TipPad+4,TipPad,b.Width-TipPad*2-2,b.Height-TipPad*2),Theme.Text,TextFormatFlags.WordBreak);}
/// <summary>
/// The tip is also set on direct children, so hovering an inner part of a composite control shows
/// the same text. Deeper descendants are not covered.
/// </summary>
private void Tip(Control control,string text){_tips.SetToolTip(control,text);foreach(Control c in control.Controls)_tips.SetToolTip(c,text);}
private void PickMedia(){using(var dialog=new OpenFileDialog{Title="Add photos or videos",Filter=SignageLibrary.SupportedFilter,Multiselect=true}){if(dialog.ShowDialog(this)!=DialogResult.OK)return;AddFiles(dialog.FileNames);}}
/// <summary>
/// _library.Add returns null for a file it refuses. The library is saved and the list rebuilt only
/// when at least one file was added.
/// </summary>
private void AddFiles(IEnumerable<string> paths){int added=0,rejected=0;foreach(var path in paths){var item=_library.Add(path);if(item!=null)added++;else rejected++;}
if(added>0){_library.Save();RefreshMediaList();}
// One summary message reports how many files were skipped, with the wording matched to the count.
if(rejected>0)MessageBox.Show(this,rejected+(rejected==1?" file was":" files were")+" skipped because that file type isn't supported.\r\n\r\nImages: JPG, PNG, GIF, BMP, WEBP\r\nVideos: MP4, WEBM, M4V, MOV","PRINOVIO Connect Vantage",MessageBoxButtons.OK,MessageBoxIcon.Information);}
/// <summary>
/// Only file drops are offered the Copy effect; every other drag is refused.
/// </summary>
private void OnMediaDragEnter(object sender,DragEventArgs e){e.Effect=e.Data.GetDataPresent(DataFormats.FileDrop)?DragDropEffects.Copy:DragDropEffects.None;}
/// <summary>
/// Switches to the media page before adding, so the new rows appear in view.
/// </summary>
private void OnMediaDragDrop(object sender,DragEventArgs e){if(!e.Data.GetDataPresent(DataFormats.FileDrop))return;Select(1);AddFiles((string[])e.Data.GetData(DataFormats.FileDrop));}
/// <summary>
/// The controls are copied to a list first because they are removed while being enumerated. Each
/// removed row is disposed, and the empty-state label is kept.
/// </summary>
private void RefreshMediaList(){foreach(var c in _mediaList.Controls.Cast<Control>().ToList()){if(c==_mediaEmpty)continue;_mediaList.Controls.Remove(c);c.Dispose();}
// Rows are stacked from y=0 with a 10-pixel gap, in library order.
_mediaEmpty.Visible=_library.Items.Count==0;int y=0;
foreach(var item in _library.Items){var row=new MediaRow(item,_library,_settings.SignageImageSeconds){Location=new Point(0,y),Width=634};
// Each handler captures its own item. Changes save the library immediately, while removing or
// moving an item saves and then rebuilds the whole list.
row.Changed+=(s,e)=>_library.Save();row.RemoveRequested+=(s,e)=>{_library.Remove(item);_library.Save();RefreshMediaList();};row.MoveRequested+=(s,delta)=>{_library.Move(item,delta);_library.Save();RefreshMediaList();};
// The row tooltip shows the item title and its type, video or image.
Tip(row,item.Title+"\r\n"+(item.IsVideo?"Video":"Image")+"\r\nUse the arrows to change where it appears in the rotation.");
_mediaList.Controls.Add(row);y+=row.Height+10;}}
/// <summary>
/// Copies every control back into LocalSettings, saves both stores, applies the startup change if
/// needed, then closes with OK.
/// </summary>
private void SaveAndClose(){
_settings.CyclePages=_cycle.Checked;_settings.ShowDashboard=_showDash.Checked;_settings.ShowGraph=_showGraph.Checked;_settings.ShowSignage=_showSignage.Checked;
_settings.DashboardSeconds=_dashSeconds.Value;_settings.GraphSeconds=_graphSeconds.Value;
_settings.SignageImageSeconds=_imageSeconds.Value;_settings.SignageVideoFull=_videoFull.Checked;_settings.SignageMuted=_muted.Checked;_settings.SignageShuffle=_shuffle.Checked;_settings.SignageShowCaption=_caption.Checked;
// The fit index maps back to "contain" or "cover", and minutes are converted back to seconds.
_settings.SignageFit=_fit.SelectedIndex==1?"contain":"cover";_settings.SignageFadeMs=_fadeMs.Value;_settings.SignageMaxSeconds=_maxMinutes.Value*60;
_settings.KioskScreen=_screen.SelectedIndex-1;
_settings.PreventSleep=_preventSleep.Checked;_settings.LockKioskExit=_lockExit.Checked;_settings.RememberUsername=_rememberUser.Checked;
// Unticking "remember" also clears the stored sign-in.
if(!_rememberUser.Checked)SavedLogin.Clear();
// The library is saved here as well as after each media edit.
_settings.Save();_library.Save();
// The registration is touched only when the checkbox differs from the current state. If Set
// returns false, a warning is shown, but the settings above are already saved.
if(_startWithWindows.Checked!=StartupRegistration.IsEnabled&&!StartupRegistration.Set(_startWithWindows.Checked))
MessageBox.Show(this,"Your settings were saved, but Windows would not accept the start-up change.\r\n\r\nThis is usually a company policy on the PC. Ask your IT contact, or add a shortcut to Vantage in the Startup folder by hand.","PRINOVIO Connect Vantage",MessageBoxButtons.OK,MessageBoxIcon.Warning);
DialogResult=DialogResult.OK;Close();}
/// <summary>
/// The path is quoted so folders with spaces open correctly. A failure is written to the log and
/// not shown to the user.
/// </summary>
private void OpenFolder(string path){try{Process.Start("explorer.exe","\""+path+"\"");}catch(Exception ex){Log.Write("Could not open "+path,ex);}}
/// <summary>
/// One shared font, used by both SizeTip and DrawTip, so the measured size matches the drawn text.
/// </summary>
private static readonly Font TipFont=Theme.Body(9f);
}}
