// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Drawing;
using ESRI.ArcGIS.SystemUI;
namespace ESRI.ArcGIS.ADF.BaseClasses
{

    /// <summary>
    /// Base of the host's commands: holds the captions, bitmap and state a command shows.
    /// </summary>
    public abstract class BaseCommand : ICommand
    {
        protected string m_caption;
        protected string m_category;
        protected string m_message;
        protected string m_toolTip;
        protected string m_name;
        protected string m_helpFile;
        protected int m_helpID;
        protected bool m_enabled = true;
        protected bool m_checked;
        protected Bitmap m_bitmap;

        protected BaseCommand()
        {
        }

        public virtual int Bitmap { get { return 0; } }
        public virtual string Caption { get { return m_caption; } }
        public virtual string Category { get { return m_category; } }
        public virtual bool Checked { get { return m_checked; } }
        public virtual bool Enabled { get { return m_enabled; } }
        public virtual int HelpContextID { get { return m_helpID; } }
        public virtual string HelpFile { get { return m_helpFile; } }
        public virtual string Message { get { return m_message; } }
        public virtual string Name { get { return m_name; } }
        public virtual string Tooltip { get { return m_toolTip; } }
        public abstract void OnCreate(object hook);
        public virtual void OnClick() { }
    }
}
