/*
 * Contract for resolving a tag to a string value, returning whether it was handled.
 */
using UnityEngine;

namespace Zenlara
{
    public interface ITagClient
    {
        bool HandleTag(string _Tag, out string _Value);
    }
}
