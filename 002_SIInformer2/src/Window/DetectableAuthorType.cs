/*
 * Seven values naming the states and outcomes of detecting an author's type.
 */
using SIInformer2.Readers;
using System.Windows;
using NLog;

namespace SIInformer2.Window
{
    public enum DetectableAuthorType { Analyze, OneParser, Exists, MultiParser, NoParser, NoPage, AnalyzeWait }
}
