/*
 * Defines pairs of classes: a Serialize form with public mutable fields, and a MaiStudio accessor
 * form with read-only properties. Each Serialize class has an explicit conversion that builds a
 * fresh accessor and calls Init to copy its fields across. AddPath on the Serialize side prefixes
 * a parent path onto file paths and forwards it to nested values. Both base classes supply no-op
 * defaults: GetID returns -1, SetPriority does nothing and IsDisable returns false.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System;

namespace CardMaker.MAI.MaiStudio
{
	public class AccessorBase
	{
		public AccessorBase()
		{}
		public virtual void AddPath(string parentPath)
		{}

		public virtual int GetID()
		{
			return -1;
		}
		public virtual void SetPriority(int pri)
		{}

		public virtual bool IsDisable()
		{
			return false;
		}
	}


	public class FilePath : AccessorBase
	{
		public FilePath()
		{
			// Starts empty so the path is never null before Init.
			path = string.Empty;
		}

		public string path
		{
			get;
			private set;
		}

    public void Init(Serialize.FilePath sz)
    {
      // The path is copied as is, so AddPath must run on the serialized form before conversion for
      // the prefix to appear here.
      this.path = sz.path;
    }

	}

}

namespace CardMaker.MAI.MaiStudio.Serialize
{
	[System.Serializable]
	public class FilePath : SerializeBase
	{
		public string path;

		public FilePath()
		{
			this.path = string.Empty;
		}
		public static explicit operator CardMaker.MAI.MaiStudio.FilePath(FilePath sz)
		{
			CardMaker.MAI.MaiStudio.FilePath root = new CardMaker.MAI.MaiStudio.FilePath();
			root.Init(sz);
			return root;
		}

		public override void AddPath(string parentPath)
		{
			// An empty path stays empty instead of becoming the bare parent. Otherwise the strings
			// are joined with no separator, e.g. "Data/" + "a.png" gives "Data/a.png".
			if (!string.IsNullOrEmpty(this.path))
			{
				this.path = parentPath + this.path;
			}
		}
	}
}

namespace CardMaker.MAI.MaiStudio
{
	public class DataConfig : AccessorBase
	{

		public DataConfig()
		{
			this.version = new Version();
			this.cardMakerVersion = new Version();
		}

		public Version version
		{
			get;
			private set;
		}
		public Version cardMakerVersion
		{
			get;
			private set;
		}

    public void Init(Serialize.DataConfig sz)
    {
      // Each serialized Version is converted through its explicit conversion.
      this.version = (Version)sz.version;
      this.cardMakerVersion = (Version)sz.cardMakerVersion;
    }
	}
}


namespace CardMaker.MAI.MaiStudio
{
  public class RomConfig : AccessorBase
  {

    public RomConfig()
    {
      this.projectName = string.Empty;
      this.version = new Version();
      this.optDir = string.Empty;
      this.ipMask = string.Empty;
    }

    public string projectName
    {
      get;
      private set;
    }
    public Version version
    {
      get;
      private set;
    }
    public string optDir
    {
      get;
      private set;
    }
    public string ipMask
    {
      get;
      private set;
    }

    public void Init(Serialize.RomConfig sz)
    {
      this.projectName = sz.projectName;
      this.version = (Version)sz.version;
      this.optDir = sz.optDir;
      this.ipMask = sz.ipMask;
    }
  }

}

namespace CardMaker.MAI.MaiStudio.Serialize
{
  [System.Serializable]
  public class RomConfig : SerializeBase
  {
    public string projectName;
    public Version version;
    public string optDir;
    public string ipMask;

    public RomConfig()
    {
      this.projectName = string.Empty;
      this.version = new Version();
      this.optDir = string.Empty;
      this.ipMask = string.Empty;
    }
    public static explicit operator CardMaker.MAI.MaiStudio.RomConfig(RomConfig sz)
    {
      CardMaker.MAI.MaiStudio.RomConfig root = new CardMaker.MAI.MaiStudio.RomConfig();
      root.Init(sz);
      return root;
    }

    public override void AddPath(string parentPath)
    {
      // Only version receives the prefix; projectName, optDir and ipMask are left unchanged.
      this.version.AddPath(parentPath);
    }
  }
}


namespace CardMaker.MAI.MaiStudio.Serialize
{
  /// <summary>
  /// Mirrors AccessorBase's defaults on the serialized side, so overrides there do the path and id
  /// work.
  /// </summary>
  public class SerializeBase
  {
    public SerializeBase()
    { }
    public virtual void AddPath(string parentPath)
    { }

    public virtual int GetID()
    {
      return -1;
    }
    public virtual void SetPriority(int pri)
    { }

    public virtual bool IsDisable()
    {
      return false;
    }
  }
}

namespace CardMaker.MAI.MaiStudio
{
	public class SerializeSortData : AccessorBase
	{

		public SerializeSortData()
		{
			// An empty read-only list keeps SortList non-null before Init.
			this.SortList = new ReadOnlyCollection<StringID>(new List<StringID>());
			this.dataName = string.Empty;
		}

		public ReadOnlyCollection<StringID> SortList
		{
			get;
			private set;
		}
		public string dataName
		{
			get;
			private set;
		}

    public void Init(Serialize.SerializeSortData sz)
    {
      List<StringID> list = new List<StringID>();
      // Each entry is converted into a new accessor, and the list is wrapped read-only so holders
      // of the accessor cannot change it.
      foreach (CardMaker.MAI.MaiStudio.Serialize.StringID orig in sz.SortList)
      {
        list.Add((StringID)orig);
      }
      this.SortList = new ReadOnlyCollection<StringID>(list);
      this.dataName = sz.dataName;
    }
	}

}

namespace CardMaker.MAI.MaiStudio.Serialize
{
	[System.Serializable]
	public class SerializeSortData : SerializeBase
	{
		public List<StringID> SortList;
		public string dataName;

		public SerializeSortData()
		{
			this.SortList = new List<StringID>();
			this.dataName = string.Empty;
		}
		public static explicit operator CardMaker.MAI.MaiStudio.SerializeSortData(SerializeSortData sz)
		{
			CardMaker.MAI.MaiStudio.SerializeSortData root = new CardMaker.MAI.MaiStudio.SerializeSortData();
			root.Init(sz);
			return root;
		}

		public override void AddPath(string parentPath)
		{
			foreach (StringID value in this.SortList)
			{
				// The prefix is forwarded to each entry; StringID's own AddPath leaves it
				// unchanged.
				value.AddPath(parentPath);
			}
		}
	}
}

namespace CardMaker.MAI.MaiStudio
{
	public class StringID : AccessorBase
	{
		/// <summary>
		/// An id is valid only above this value, so 0 counts as valid and -1 does not.
		/// </summary>
		public const int InvalidID = -1;

		public StringID()
		{
			this.Clear();
		}

		public int id
		{
			get;
			private set;
		}
		public string str
		{
			get;
			private set;
		}

    public void Init(Serialize.StringID sz)
    {
      this.id = sz.id;
      this.str = sz.str;
    }

    private void Clear()
    {
      this.id = InvalidID;
      this.str = string.Empty;
    }

    public bool IsValid()
    {
      bool ret = false;
      // e.g. id 0 gives true; the default -1 from Clear gives false.
      if (this.id > InvalidID)
      {
        ret = true;
      }
      return ret;
    }

	}

}

namespace CardMaker.MAI.MaiStudio.Serialize
{
	[System.Serializable]
	public class StringID : SerializeBase
	{
    public const int InvalidID = -1;
		public int id;
		public string str;

		public StringID()
		{
			this.Clear();
		}
		public static explicit operator CardMaker.MAI.MaiStudio.StringID(StringID sz)
		{
			CardMaker.MAI.MaiStudio.StringID root = new CardMaker.MAI.MaiStudio.StringID();
			root.Init(sz);
			return root;
		}

		/// <summary>
		/// An id-string pair holds no file path, so nothing is prefixed.
		/// </summary>
		public override void AddPath(string parentPath)
		{
		}

    /// <summary>
    /// Resets to the invalid id and an empty string, so a newly built value reports IsValid false.
    /// </summary>
    private void Clear()
    {
      this.id = InvalidID;
      this.str = string.Empty;
    }

    public bool IsValid()
    {
      bool ret = false;
      if (this.id > InvalidID)
      {
        ret = true;
      }
      return ret;
    }
	}
}
