/*
 * Builds the sample author page the parser tests serve from a local server. The page has a Повести
 * section holding one text with genre, comment link and description, and a Рассказы section
 * holding one text.
 */
namespace SIInformer2.Tests
{
    /// <summary>
    /// Author pages in the format of the site that the SamLib parser reads.
    /// </summary>
    internal static class SamLibPages
    {
        /// <summary>
        /// Path of the author page, used both as the key under which the local server serves it and
        /// as the tail of the author URL.
        /// </summary>
        public const string AuthorPath = "/p/petrov/indexdate.shtml";

        /// <summary>
        /// povestSize is the size of the first text in kilobytes, written with a trailing k.
        /// withNewText inserts a second text into the Повести section, just before the Рассказы
        /// heading, so the parsed order stays povest, novyj, rasskaz.
        /// </summary>
        public static string Page(string povestSize, bool withNewText)
        {
            return "<html><head><title>Журнал \"Самиздат\".Петров Андрей</title></head><body>" +
                   "<font size=+1><b>Повести</b></font>" +
                   "<DL><DT><li><A HREF=povest.shtml><b>Повесть</b></A> &nbsp; <b>" + povestSize + "k</b> &nbsp; <small>\"Фэнтези\" " +
                   "<A HREF=\"/comment/p/petrov/povest\">Комментарии: 12 (01/02/2010)</A></small></DT>" +
                   "<DD><font color=\"#555555\">О драконах &amp; рыцарях</font></DL>" +
                   (withNewText ? "<DL><DT><li><A HREF=novyj.shtml><b>Новый</b></A> &nbsp; <b>5k</b></DT></DL>" : "") +
                   "<font size=+1><b>Рассказы</b></font>" +
                   "<DL><DT><li><A HREF=rasskaz.shtml><b>Рассказ</b></A> &nbsp; <b>15k</b> &nbsp; <small>\"Проза\"</small></DT></DL>" +
                   "</body></html>";
        }
    }
}
