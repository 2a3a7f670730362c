/*
 * Builds the main menu in code: File holds autotest start, autotest stop and exit, followed by a
 * top-level Config item and a Help menu with help and about. Headers are bound through
 * Program.BindingLang with language keys. Each clickable item except help carries a
 * MainMenuOperation in its Tag, and its Click goes to item_Click, which passes that operation to
 * the handler set by Init or the Handler property. The handler must be set before any such item is
 * clicked.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace SharpLib
  {
  public partial class MainMenuControl : Menu
    {
    public MainMenuHandler Handler
      {
      get { return _handler; }
      set { _handler = value; }
      }
    /// <summary>
    /// Setting these item properties swaps only the field; the menu keeps showing the items added
    /// in the constructor.
    /// </summary>
    public MenuItem FileItem
      {
      get { return _fileItem; }
      set { _fileItem = value; }
      }
    public MenuItem ConfigItem
      {
      get { return _configItem; }
      set { _configItem = value; }
      }
    public MenuItem HelpMainItem
      {
      get { return _helpMainItem; }
      set { _helpMainItem = value; }
      }
    public MenuItem HelpItem
      {
      get { return _helpItem; }
      set { _helpItem = value; }
      }
    public MenuItem AboutItem
      {
      get { return _aboutItem; }
      set { _aboutItem = value; }
      }
    public MenuItem ExitItem
      {
      get { return _exitItem; }
      set { _exitItem = value; }
      }
    public MenuItem AutotestStart
      {
      get { return _autotestStart; }
      set { _autotestStart = value; }
      }
    public MenuItem AutotestStop
      {
      get { return _autotestStop; }
      set { _autotestStop = value; }
      }
    public MainMenuControl()
      {
      InitializeComponent();
      _fileItem = new MenuItem();
      Program.BindingLang(_fileItem, MenuItem.HeaderProperty, "MainMenu/File");
      _configItem = new MenuItem();
      _configItem.Tag = MainMenuOperation.Config;
      Program.BindingLang(_configItem, MenuItem.HeaderProperty, "MainMenu/Config");
      _exitItem = new MenuItem();
      _exitItem.Tag = MainMenuOperation.Exit;
      Program.BindingLang(_exitItem, MenuItem.HeaderProperty, "MainMenu/Exit");
      _autotestStart = new MenuItem();
      _autotestStart.Tag = MainMenuOperation.AutotestStart;
      Program.BindingLang(_autotestStart, MenuItem.HeaderProperty, "MainMenu/AutotestStart");
      _autotestStop = new MenuItem();
      _autotestStop.Tag = MainMenuOperation.AutotestStop;
      Program.BindingLang(_autotestStop, MenuItem.HeaderProperty, "MainMenu/AutotestStop");
      _helpMainItem = new MenuItem();
      Program.BindingLang(_helpMainItem, MenuItem.HeaderProperty, "MainMenu/Help");
      _helpItem = new MenuItem();
      _helpItem.Header = "Справка";
      // Help runs through a command instead and has no Tag, so it must stay off item_Click, whose
      // enum cast would throw on a null Tag.
      _helpItem.Command = Program.HelpCommand;
      Program.BindingLang(_helpItem, MenuItem.HeaderProperty, "MainMenu/Context");
      _aboutItem = new MenuItem();
      _aboutItem.Header = "О программе";
      _aboutItem.Tag = MainMenuOperation.About;
      Program.BindingLang(_aboutItem, MenuItem.HeaderProperty, "MainMenu/About");
      _helpMainItem.Items.Add(_helpItem);
      _helpMainItem.Items.Add(new Separator());
      _helpMainItem.Items.Add(_aboutItem);
      _fileItem.Items.Add(_autotestStart);
      _fileItem.Items.Add(_autotestStop);
      _fileItem.Items.Add(_exitItem);
      Items.Add(_fileItem);
      Items.Add(_configItem);
      Items.Add(_helpMainItem);
      _autotestStart.Click += new RoutedEventHandler(item_Click);
      _autotestStop.Click += new RoutedEventHandler(item_Click);
      _exitItem.Click += new RoutedEventHandler(item_Click);
      // Config is a top-level item with no submenu, so its own Click triggers the operation.
      _configItem.Click += new RoutedEventHandler(item_Click);
      _aboutItem.Click += new RoutedEventHandler(item_Click);
      }
    public void Init(MainMenuHandler handler)
      {
      _handler = handler;
      }
    void item_Click(object sender, RoutedEventArgs e)
      {
      MenuItem item = (MenuItem)sender;
      // The Tag set in the constructor picks the operation; for example, the exit item yields
      // MainMenuOperation.Exit.
      MainMenuOperation op = (MainMenuOperation)item.Tag;
      // Throws NullReferenceException if neither Init nor Handler has set a handler yet.
      _handler(op);
      }
    MainMenuHandler _handler;
    MenuItem _fileItem;
    MenuItem _configItem;
    MenuItem _helpMainItem;
    MenuItem _helpItem;
    MenuItem _aboutItem;
    MenuItem _exitItem;
    MenuItem _autotestStart;
    MenuItem _autotestStop;
    }
  }
