/*
 * Keeps an ordered tag display list that is saved to and loaded from XML; each row holds a tag
 * name and a label built from the authors carrying that tag. ComposeVisualName finds or creates a
 * row and fills its label, while MarkAllAsRemovable clears every label.
 * RemoveRedundantAndServiceCalculation then drops each row whose label is still null and flags the
 * first and last survivors. RequiredSave is not serialized and becomes true when rows are added,
 * removed, swapped, or when a watched row reports a change of Name. After LoadFromXml,
 * RestoreEventHandler has to be called so loaded rows are watched too.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using Logic;
using NLog;

namespace SIInformer2.Logic
{
	/// <summary>
	/// Список визуализации тегов
	/// </summary>
	[Serializable]
	public class TagVisualizationList : List<TagVisualization>
	{
		/// <summary>
		/// Требуется сохранить
		/// </summary>
		[XmlIgnore]
		public bool RequiredSave
		{
			get;
			set;
		}

		/// <summary>
		/// Загрузить из XML
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public static TagVisualizationList LoadFromXml(string fileName)
		{
			// Any failure, such as a missing file or malformed XML, is logged as a warning and
			// yields a new empty list, so callers never get null or an exception here; that list
			// has RequiredSave false and no handlers attached.
			try {
				string str = File.ReadAllText(fileName);
				StringReader strReader = new StringReader(str);
				XmlSerializer serializer = new XmlSerializer(typeof(TagVisualizationList));
				TagVisualizationList data = 
					(TagVisualizationList)serializer.Deserialize(strReader);
				LogManager.GetCurrentClassLogger()
					.Trace("TagVisualizationList Load From Xml");
				return data;
			} catch (Exception e) {
				LogManager.GetCurrentClassLogger()
					.Warn("Default TagVisualizationList", e);
				return new TagVisualizationList();
			}
		}

		/// <summary>
		/// Сохранить в XML файл
		/// </summary>
		/// <param name="fileName"></param>
		public void SaveToXML(string fileName)
		{
			try {
				XmlSerializer serializer = new XmlSerializer(typeof(TagVisualizationList));
				StringBuilder sb = new StringBuilder();
				StringWriter strWriter = new StringWriter(sb, CultureInfo.InvariantCulture);
				// Passing a single empty qualified name stops the serializer from writing the
				// default xsi/xsd namespace declarations on the root element.
				serializer.Serialize(strWriter, this, 
				                     new XmlSerializerNamespaces(new XmlQualifiedName[] { 
				                     	new XmlQualifiedName(String.Empty)}));

				// Save
				{
					// The text goes to a side file first and is then copied over the target with
					// overwrite, so a failure while writing leaves the existing file as it was;
					// errors are only logged, and RequiredSave is not cleared.
					string tempfile = fileName + ".tmp";
					File.WriteAllText(tempfile, sb.ToString());
					File.Copy(tempfile, fileName, true);
					File.Delete(tempfile);
				}
				LogManager.GetCurrentClassLogger()
					.Trace("TagVisualizationList Write To Xml");
			} catch (Exception e) {
				LogManager.GetCurrentClassLogger()
					.ErrorException("TagVisualizationList Write To Xml is ERROR", e);
			}
		}

		/// <summary>
		/// Пометить все как требующие удаления
		/// </summary>
		public void MarkAllAsRemovable()
		{
			foreach (var tagVisual in this) {
				// A null label is the removal mark that RemoveRedundantAndServiceCalculation
				// checks; the edge flags are cleared so only the new ends get set later.
				tagVisual.VisualizationName = null;
				tagVisual.IsFirst = false;
				tagVisual.IsLast = false;
				tagVisual.Expanded = false;
			}
		}

		/// <summary>
		/// Переместить вверх
		/// </summary>
		/// <param name="tag"></param>
		public void Up(TagVisualization tag)
		{
			// смещение
			int i = IndexOf(tag);
			// The top row stays where it is; otherwise, for example, a row at index 3 swaps places
			// with the row at index 2.
			if (i == 0) return;
			
			// обмен
			var f = this[i];
			this[i] = this[i - 1];
			this[i - 1] = f;
			RequiredSave = true;
		}

		/// <summary>
		/// Переместить вниз
		/// </summary>
		/// <param name="tag"></param>
		public void Down(TagVisualization tag)
		{
			// смещение
			int i = IndexOf(tag);
			// The bottom row stays where it is; otherwise the row at index i swaps places with the
			// row at i + 1.
			if (i == Count - 1) return;
			
			// обмен
			var f = this[i];
			this[i] = this[i + 1];
			this[i + 1] = f;
			RequiredSave = true;
		}

		/// <summary>
		/// Составить визуальное наименование
		/// </summary>
		/// <param name="tagname"></param>
		/// <param name="authorList"></param>
		public void ComposeVisualName(string tagname, List<Author> authorList)
		{
			// поиск
			foreach (var item in this) {
				// Names are compared exactly, including case, and only the first matching row is
				// refreshed.
				if (item.Name == tagname) {
					item.ComposeVisualName(authorList);
					return;
				}
			}

			// добавление
			var tag = new TagVisualization {
				Name = tagname
			};
			// New rows are watched here; rows that came from XML get the same handler through
			// RestoreEventHandler.
			tag.PropertyChanged += TagPropertyChanged;
			tag.ComposeVisualName(authorList);
			Add(tag);
			RequiredSave = true;
		}

		/// <summary>
		/// Обработка события изменения свойств
		/// </summary>
		/// <param name="sender">Объект</param>
		/// <param name="e">Параметры</param>
		void TagPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Name") {
				RequiredSave = true;
			}
		}

		/// <summary>
		/// Удалить все оставшееся для визуализации и созданное для раскрытия 
		/// списка последних тегов
		/// </summary>
		public void RemoveRedundantAndServiceCalculation()
		{
			int i = 0;
			// i only advances when a row is kept, because RemoveAt shifts the next row into
			// position i.
			while (i < Count) {
				if (this[i].VisualizationName == null) {
					// The handler is detached so that a removed row can no longer set
					// RequiredSave.
					this[i].PropertyChanged -= TagPropertyChanged;
					RemoveAt(i);
					RequiredSave = true;
				} else {
					i++;
				}
			}
			// Only the current ends are set here; flags on other rows are cleared only by
			// MarkAllAsRemovable.
			if (Count > 0) {
				this[0].IsFirst = true;
				this[Count - 1].IsLast = true;
			}
		}
		
		/// <summary>
		/// Установка события изменения наименования
		/// </summary>
		public void RestoreEventHandler()
		{
			foreach (var item in this) {
				// Event subscriptions are not restored by deserialization; each call adds one more
				// subscription per row.
				item.PropertyChanged += TagPropertyChanged;
			}
		}

	}

	/// <summary>
	/// Визуализация строки тега
	/// </summary>
	[Serializable]
	public class TagVisualization : BindableObject
	{
		bool _existsIsNewAuthor;
		bool _expanded;
		bool _isFirst;
		bool _isLast;
		string _visualizationName;
		
		/// <summary>
		/// Наименование тега
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Расширена
		/// </summary>
		[XmlIgnore]
		public bool Expanded
		{
			get {
				return _expanded;
			}
			set {
				// Each setter raises PropertyChanged only when the value actually changes.
				if (value != _expanded) {
					_expanded = value;
					RaisePropertyChanged("Expanded");
				}
			}
		}

		/// <summary>
		/// Наименование тега
		/// </summary>
		[XmlIgnore]
		public string VisualizationName
		{
			get {
				return _visualizationName;
			}
			set {
				if (value != _visualizationName) {
					_visualizationName = value;
					RaisePropertyChanged("VisualizationName");
				}
			}
		}

		/// <summary>
		/// Существует новый автор
		/// </summary>
		[XmlIgnore]
		public bool ExistsIsNewAuthor
		{
			get {
				return _existsIsNewAuthor;
			}
			set {
				if (value != _existsIsNewAuthor) {
					_existsIsNewAuthor = value;
					RaisePropertyChanged("ExistsIsNewAuthor");
				}
			}
		}

		/// <summary>
		/// Первый
		/// </summary>
		[XmlIgnore]
		public bool IsFirst
		{
			get {
				return _isFirst;
			}
			set {
				if (value != _isFirst) {
					_isFirst = value;
					RaisePropertyChanged("IsFirst");
				}
			}
		}

		/// <summary>
		/// Последний
		/// </summary>
		[XmlIgnore]
		public bool IsLast
		{
			get {
				return _isLast;
			}
			set {
				if (value != _isLast) {
					_isLast = value;
					RaisePropertyChanged("IsLast");
				}
			}
		}
		
		/// <summary>
		/// Составить визуальное наименование
		/// </summary>
		/// <param name="authorList">Список авторов</param>
		public void ComposeVisualName(List<Author> authorList)
		{
			// подсчет
			int count = 0;
			int countNew = 0;
			// The flag is reset on each call, so a tag that no longer has any new author loses it.
			ExistsIsNewAuthor = false;
			foreach (var item in authorList) {
				// An author counts toward this tag when its properties contain the name, and also
				// toward countNew when it is marked new.
				if (item.Properties.ContainsTag(Name)) {
					count++;
					if (item.IsNew) {
						countNew++;
						ExistsIsNewAuthor = true;
					}
				}
			}
			
			// присвоение имени
			string visualName = Name != AuthorProperties.NoTagsName
				? Name
				: "Без тегов";
			// Example: a tag with 5 authors, 2 of them new, becomes "Name (5/2)"; with no new
			// authors it becomes "Name (5)". The NoTagsName tag uses a fixed label instead of its
			// name.
			visualName += " (" + count;
			if (countNew != 0) {
				visualName += "/" + countNew + ")";
			} else {
				visualName += ")";
			}
			VisualizationName = visualName;
		}
	}
}
