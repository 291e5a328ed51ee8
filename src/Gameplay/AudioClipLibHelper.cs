/*
 * Builds a tree from slash-separated names and writes it out as C# source. Each path segment
 * becomes a nested static class, and each leaf becomes a string constant whose value is its own
 * name. Only the node built with a namespace wraps its output in a namespace block.
 */
namespace Valdaro.Gameplay
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Fox.Extensions;

    public class AudioClipLibHelper
    {
        List<string> _rootObjects;
        Dictionary<string, AudioClipLibHelper> _subClasses;
        string _rootName;
        bool _isTopMostNode;
        string _nameSpace;

        public AudioClipLibHelper(string root, string rootNameSpace = null)
        {
            _nameSpace = rootNameSpace;
            _isTopMostNode = !string.IsNullOrEmpty(rootNameSpace);
            _rootName = root;
            _rootObjects = new List<string>();
            _subClasses = new Dictionary<string, AudioClipLibHelper>();
        }

        /// <summary>
        /// Splits off the first segment and passes the rest to that child. For example,
        /// "Ui/Menu/Click" adds "Menu/Click" to child "Ui", which adds "Click" to child "Menu" as a
        /// constant. Returns this so calls can be chained.
        /// </summary>
        public AudioClipLibHelper Add(string path)
        {
            if (path.Contains("/"))
            {
                string root = path.Split('/').First();
                string child = path.Substring(root.Length + 1);
                if (!_subClasses.ContainsKey(root))
                {
                    // Child nodes get no namespace, so they never open their own namespace block.
                    _subClasses[root] = new AudioClipLibHelper(root);
                }

                _subClasses[root].Add(child);
            }
            else
            {
                _rootObjects.Add(path);
            }

            return this;
        }

        public string Write()
        {
            var sb = new StringBuilder();
            if (_isTopMostNode)
            {
                sb.AppendLineFormat("namespace {0}{{", _nameSpace);
            }

            // Uses Replace instead of a format call, so the literal brace in this line needs no
            // escaping.
            sb.AppendLine("  public static class {className}  {".Replace("{className}", this._rootName));

            foreach (var entry in _rootObjects)
            {
                // Adding the same leaf twice writes the constant twice.
                sb.AppendLineFormat("public const string {0} = nameof({0});", entry);
            }

            foreach (var entry in _subClasses)
            {
                sb.AppendLine(entry.Value.Write());
            }

            sb.AppendLine("}");

            if (_isTopMostNode)
            {
                sb.AppendLine("}");
            }
            return sb.ToString();
        }
    }
}
