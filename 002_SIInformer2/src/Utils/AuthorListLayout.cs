/*
 * Two values, Left and Right, choosing a side for the author list layout.
 */
using System.Xml.Serialization;

namespace SIInformer2.Utils
{
    public enum AuthorListLayout { Left, Right }
}
