using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web;
using System.IO;

namespace PELLAFEN.XHandler.Core
{
	/// <summary>
	/// Process-wide singleton that maps the first path segment to a handler assembly and caches the
	/// types it resolves.
	/// </summary>
	internal sealed class Mapping
	{
		public static Mapping Current
		{
			get { return pm; }
		}

		Dictionary<string, MappingNode> pathmapping = null;
		Dictionary<string, Type> typemapping = new Dictionary<string, Type>();
		private Mapping() { }

		public MappingNode this[string path]
		{
			get
			{
				if (path == null) return null;
				if (pathmapping == null)
				{
					ParseMapping();
				}
				// Path keys are lowercased on both sides, so lookups ignore case.
				Dictionary<string, MappingNode> map = pathmapping ?? new Dictionary<string, MappingNode>();
				string search = path.ToLower();
				return map.ContainsKey(search) ? map[search] : null;
			}
		}

		void ParseMapping()
		{
			pathmapping = new Dictionary<string, MappingNode>();
			string pathconfig = AppUtility.GetConfValue(Properties.Resources.ConfSectionName, Properties.Resources.ConfKey_PathMapping);
			// Entries are '|'-separated, each as "key,assembly[,suffix[,logex]]". Entries with
			// fewer than two fields, an empty assembly, a duplicate key or a key with invalid
			// filename characters are skipped, and the first duplicate wins.
			string[] pathmaping = pathconfig.Split('|');
			for (int i = 0; i < pathmaping.Length; i++)
			{
				string[] paths = pathmaping[i].Split(',');
				if (paths.Length < 2) continue;
				string key = paths[0].Trim().ToLower();
				string assemblyname = paths[1].Trim();
				string suffix = Properties.Resources.DefaultTypeSuffix;
				string logex = "1";
				if (paths.Length > 2)
				{
					suffix = paths[2].Trim();
				}
				if (paths.Length > 3)
				{
					logex = paths[3].Trim();
				}
				if (assemblyname == "" || pathmapping.ContainsKey(key)
					|| key.IndexOfAny(Path.GetInvalidFileNameChars()) > -1)
				{
					continue;
				}
				// A fourth field of "0" marks the node as login-excluded; any other value, or
				// none, leaves login required.
				MappingNode mapitem = new MappingNode(key, assemblyname, suffix, logex.Equals("0"));
				pathmapping.Add(key, mapitem);
			}
		}

		internal object[] CurrentMapping
		{
			get
			{
				string path = HttpContext.Current.Request.Path;
				string rootname = HttpContext.Current.Request.ApplicationPath;
				if (rootname == "/") rootname = "";
				// Strips the app root and its slash: with app "/app" and path "/app/sys/a/b.aspx",
				// this leaves "sys/a/b.aspx".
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
					// An unmapped first segment falls back to the "" root mapping, which is then
					// given the whole path.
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

		private object[] CurrentMappedType(bool isroot, string rootpath, string path, MappingNode node)
		{
			int pathsuffixindex = path.LastIndexOf(AppUtility.GetConfValue(Properties.Resources.ConfSectionName, Properties.Resources.ConfKey_PathSuffix), StringComparison.OrdinalIgnoreCase);
			// "a/b.aspx" with suffix ".aspx" becomes "a.b", and with assembly X and handler suffix
			// H the type is "X.a.bH".
			path = path.Substring(0, pathsuffixindex).Replace("/", ".");
			string typename = node.Assembly.GetName().Name + "." + path + node.HandlerSuffix;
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
			// A miss under a sub-mapping is retried once against the root mapping with the full
			// path.
			if (t == null && !isroot)
			{
				var node2 = this[""];
				if (node2 != null)
				{
					return CurrentMappedType(true, rootpath, rootpath, node2);
				}
			}
			return new object[] { node, t };
		}

		/// <summary>
		/// Created eagerly when the type is first used; the singleton is shared by all requests.
		/// </summary>
		static Mapping pm = new Mapping();
	}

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

		Assembly ass = null;
		public Assembly Assembly
		{
			get
			{
				return ass;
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
		/// A failed assembly load leaves Assembly null without raising an error.
		/// </summary>
		public MappingNode(string path, string assemblyName, string handlerSuffix, bool loginExclude)
		{
			this.path = path;
			this.handlerSuffix = handlerSuffix;
			this.loginExclude = loginExclude;
			try
			{
				ass = Assembly.Load(assemblyName);
			}
			catch
			{
			}
		}
	}
}
