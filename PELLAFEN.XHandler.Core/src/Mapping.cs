/*
 * Resolves the current request path to a handler type. The first path segment picks a configured
 * node, which names an assembly and a type-name suffix, and the rest of the path, without its
 * configured extension, becomes a dotted type name in that assembly. The path map is parsed from
 * configuration on first lookup. Type lookups, hits and misses alike, are cached for the life of
 * the instance, and a miss under a sub-mapping is retried against the root node, which is mapped
 * under the empty key.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Reflection;
using System.Web;
using System.IO;

namespace PELLAFEN.XHandler.Core
{
	internal sealed class Mapping
	{
		public static Mapping Current
		{
			get { return current; }
		}

		Dictionary<string, MappingNode> pathmapping = null;
		ConcurrentDictionary<string, Type> typemapping = new ConcurrentDictionary<string, Type>();
		private Mapping() { }

		/// <summary>
		/// Keys are stored lowercased, so lookups ignore case; a null path gives null.
		/// </summary>
		public MappingNode this[string path]
		{
			get
			{
				if (path == null) return null;
				if (pathmapping == null)
				{
					ParseMapping();
				}
				Dictionary<string, MappingNode> map = pathmapping ?? new Dictionary<string, MappingNode>();
				string search = path.ToLower();
				return map.ContainsKey(search) ? map[search] : null;
			}
		}

		void ParseMapping()
		{
			// The map is filled before it is published, so other requests never see it half built.
			var map = new Dictionary<string, MappingNode>();
			string pathconfig = AppUtility.GetConfValue(Properties.Resources.ConfSectionName, Properties.Resources.ConfKey_PathMapping);
			// Entries are '|'-separated, each as "key,assembly[,suffix[,loginex]]". Entries with
			// fewer than two fields, an empty assembly, a duplicate key or a key with invalid
			// filename characters are skipped, and the first duplicate wins.
			string[] entries = pathconfig.Split('|');
			for (int i = 0; i < entries.Length; i++)
			{
				string[] fields = entries[i].Split(',');
				if (fields.Length < 2) continue;
				string key = fields[0].Trim().ToLower();
				string assemblyname = fields[1].Trim();
				string suffix = Properties.Resources.DefaultTypeSuffix;
				string loginex = "1";
				if (fields.Length > 2)
				{
					suffix = fields[2].Trim();
				}
				if (fields.Length > 3)
				{
					loginex = fields[3].Trim();
				}
				if (assemblyname == "" || map.ContainsKey(key)
					|| key.IndexOfAny(Path.GetInvalidFileNameChars()) > -1)
				{
					continue;
				}
				// Only a fourth field of "0" marks the node as login-excluded, as in
				// "admin,My.Handlers,Handler,0".
				MappingNode mapitem = new MappingNode(key, assemblyname, suffix, loginex.Equals("0"));
				map.Add(key, mapitem);
			}
			pathmapping = map;
		}

		/// <summary>
		/// For example, app "/app" and request "/app/admin/user/list.ashx" give rootpath "admin"
		/// and path "user/list.ashx". If no "admin" node exists, the root node is used with the
		/// full "admin/user/list.ashx". Returns {node, Type}, or null when neither node exists.
		/// </summary>
		internal object[] CurrentMapping
		{
			get
			{
				string path = HttpContext.Current.Request.Path;
				string rootname = AppUtility.AppPath;
				// The extra 1 drops the slash that follows the application path, which is "" at
				// the root.
				path = path.Substring(rootname.Length + 1);
				string apppath = path;
				int slashindex = path.IndexOf("/");
				string rootpath;
				if (slashindex < 0)
				{
					rootpath = "";
				}
				else
				{
					rootpath = path.Substring(0, slashindex);
					path = path.Substring(slashindex + 1);
				}
				MappingNode node = this[rootpath];
				if (node == null)
				{
					if (rootpath != "")
					{
						node = this[""];
					}
					if (node == null)
					{
						return null;
					}
					rootpath = "";
					path = apppath;
				}
				return CurrentMappedType(rootpath == "", apppath, path, node);
			}
		}

		/// <summary>
		/// With assembly name "My.Handlers", node suffix "Handler" and configured extension
		/// ".ashx", "user/list.ashx" becomes type "My.Handlers.user.listHandler", looked up
		/// ignoring case.
		/// </summary>
		private object[] CurrentMappedType(bool isroot, string apppath, string path, MappingNode node)
		{
			int pathsuffixindex = path.LastIndexOf(AppUtility.GetConfValue(Properties.Resources.ConfSectionName, Properties.Resources.ConfKey_PathSuffix), StringComparison.OrdinalIgnoreCase);
			path = path.Substring(0, pathsuffixindex).Replace("/", ".");
			string typename = node.Assembly.GetName().Name + "." + path + node.HandlerSuffix;
			// At the root, any cached entry, null included, is returned at once; under a
			// sub-mapping, only a cached found type is.
			if (typemapping.ContainsKey(typename) && (isroot || typemapping[typename] != null))
			{
				return new object[] { node, typemapping[typename] };
			}
			Type t = null;
			try
			{
				t = typemapping.ContainsKey(typename) ? null : node.Assembly.GetType(typename, false, true);
				// Misses are cached as null too, so a failed lookup is not repeated, but a cached miss
				// under a sub-mapping still goes on to the root retry below.
				typemapping[typename] = t;
			}
			catch
			{
			}
			// The retry uses the whole path, first segment included, against the root node.
			if (t == null && !isroot)
			{
				var rootnode = this[""];
				if (rootnode != null)
				{
					return CurrentMappedType(true, apppath, apppath, rootnode);
				}
			}
			return new object[] { node, t };
		}

		static Mapping current = new Mapping();
	}

	/// <summary>
	/// Holds one parsed mapping entry, with all values fixed at construction.
	/// </summary>
	internal sealed class MappingNode
	{
		string path = "";
		string handlerSuffix = "";
		bool loginExclude = false;

		public string Path
		{
			get
			{
				return path;
			}
		}

		public string HandlerSuffix
		{
			get
			{
				return handlerSuffix;
			}
		}

		public bool IsLoginExclude
		{
			get
			{
				return loginExclude;
			}
		}

		Assembly assembly = null;
		public Assembly Assembly
		{
			get
			{
				return assembly;
			}
		}

		System.Resources.ResourceManager rm = null;
		public System.Resources.ResourceManager Resources
		{
			get
			{
				return rm;
			}
		}

		/// <summary>
		/// A failed assembly load leaves Assembly null.
		/// </summary>
		public MappingNode(string path, string assemblyName, string handlerSuffix, bool loginExclude)
		{
			this.path = path;
			this.handlerSuffix = handlerSuffix;
			this.loginExclude = loginExclude;
			try
			{
				assembly = Assembly.Load(assemblyName);
			}
			catch
			{
			}
		}
	}
}
