/*
 * Lists colour-scheme XAML files in Paths.ColorSchemePath and applies one to a WPF application.
 * ApplyTheme clears the merged dictionaries, adds the chosen colour dictionary or the built-in
 * Style/Colors.xaml, then adds the control style dictionaries in a fixed order after it.
 */
using System.IO;
using System.Windows;
using System.Windows.Markup;

namespace SIInformer2.Utils
{
  public static class ThemesManager
  {
    public static string[] GetThemes()
    {
      // A missing scheme folder gives an empty list, not an exception.
      if (!Directory.Exists (Paths.ColorSchemePath))
      {
        return new string[0];
      }

      var files = Directory.GetFiles (Paths.ColorSchemePath, "*.xaml");
      var themes = new string[files.Length];
      for (var i = 0; i < files.Length; i++)
      {
        // ChangeExtension with an empty extension leaves a trailing dot, which Trim removes, so
        // "Dark.xaml" becomes "Dark"; GetThemeResourceDictionary adds ".xaml" back.
        themes[i] = Path.ChangeExtension(Path.GetFileName(files[i]), "").Trim ('.');
      }
      
      return themes;
    }

    public static ResourceDictionary GetThemeResourceDictionary (string theme)
    {
      var path = Path.Combine (Paths.ColorSchemePath, theme) + ".xaml";

      using (var stream = File.OpenRead (path))
      {
        // If the file's root is not a ResourceDictionary the result is null and no colour
        // dictionary is added.
        return XamlReader.Load (stream) as ResourceDictionary;
      }
    }

    public static void ApplyTheme(this Application app, string theme)
    {
      // Clearing first makes each call replace the dictionaries instead of stacking themes.
      app.Resources.MergedDictionaries.Clear();


      // A null, empty or blank name selects the built-in colours.
      var themeDictionary = string.IsNullOrWhiteSpace (theme) 
        ? Extension.Like<ResourceDictionary> (Application.LoadComponent (new System.Uri ("Style/Colors.xaml", System.UriKind.Relative))) 
        : GetThemeResourceDictionary (theme);

      if (themeDictionary != null)
      {
        app.Resources.MergedDictionaries.Add (themeDictionary);
      }

      var dictionaries = new []
      {
        "Style/Summary.xaml",
        "Style/Button.xaml",
        "Style/CheckBox.xaml",
        "Style/RadioButton.xaml",
        "Style/ScrollBar.xaml",
        "Style/ScrollViewer.xaml",
        "Style/Expander.xaml",
        "Style/ComboBox.xaml",
        "Style/TextBox.xaml",
        "Style/Label.xaml",
        "Style/ListBox.xaml",
        "Style/ToggleButton.xaml",
        "Style/GridSplitter.xaml"
      };

      foreach (var dictionary in dictionaries)
      {
        // Only non-null results are merged.
        themeDictionary = Extension.Like<ResourceDictionary>(Application.LoadComponent(new System.Uri(dictionary, System.UriKind.Relative)));
      
        if (themeDictionary != null)
        {
          app.Resources.MergedDictionaries.Add(themeDictionary);
        }    
      }
    }
  }
}
