/*
 * Tracks the images shown in the side bar list box. Each Thumb holds an address or derived file
 * name plus site, title and size, and displays as its address; Thumbs adds to its own list and to
 * the side bar together, marshalling onto the UI thread when needed, and can rebuild the list box
 * from the list.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

namespace TorreNex
{
	public class Thumb
	{
		public string name;
		public Bitmap bmp;
		public object temp;
		public string url;
		public string site;
		public string title;
		public Size size;


		/// <summary>
		/// Constructors chain down to the private one, which also derives name from the address.
		/// </summary>
		public Thumb(string address, string site, string title, Size size) : this(address, site, title)
		{
			this.size = size;
		}
		
		public Thumb(string address, string site, string title) : this(address, title)
		{
			this.site = site;
		}
		
		private Thumb(string address, string title)
		{
			url = address;
			this.title = title;
			this.name = Utils.UrlToFilename(address);
		}
	
		public string UrlOrFileName
		{
			get
			{
				if (!string.IsNullOrEmpty(url))
					return url;
				return name;
			}
		}
		
		public override string ToString()
		{
			return UrlOrFileName;
		}
	}

	public class Thumbs : List<Thumb>
	{
		ListBox listBox;
		static bool limitDialogShown = false;

		public Thumbs (ListBox sideBar)
		{
			sideBar.MouseEnter += new EventHandler(lb_MouseEnter); 
			sideBar.MouseLeave += new EventHandler(lb_MouseLeave); 
			this.listBox = sideBar;
		}
		
		/// <summary>
		/// Refuses new items past 100 while an unverified trial record exists, showing the notice
		/// only once per process; the side bar update goes through Invoke when called off the UI
		/// thread.
		/// </summary>
		public bool Add(Thumb t)
		{
			if (Count>=100 && TrialDialog.info!=null  && !TrialDialog.info.verified)
			{
				if (!limitDialogShown)
					MessageBox.Show(Resource.Max100Images, Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				limitDialogShown = true;
				return false;
			}
			base.Add(t);
			if (TorreNex.instance.SideBar.InvokeRequired)
				TorreNex.instance.SideBar.Invoke(new EventHandler(delegate { TorreNex.instance.SideBar.Items.Add(t);})); 
			else
				TorreNex.instance.SideBar.Items.Add(t);
			return true;
		}

		public bool SelectAdd(Thumb t)
		{
			bool result = this.Add(t);
			if (TorreNex.instance.SideBar.InvokeRequired)
				TorreNex.instance.SideBar.Invoke(new EventHandler(delegate { TorreNex.instance.SideBar.SelectedItems.Add(t);})); 
			else
				TorreNex.instance.SideBar.SelectedItems.Add(t);
			return result;
		}
		
		/// <summary>
		/// Refills the list box passed to the constructor from the list; any exception is
		/// swallowed.
		/// </summary>
		public void RebuildSideBar()
		{
			try
			{
				listBox.SuspendLayout();
				{
					listBox.Items.Clear();
					foreach (Thumb t in this) listBox.Items.Add(t);
				}
				listBox.ResumeLayout();
			}
			catch {}
		}
			
		/// <summary>
		/// Compares UrlOrFileName ignoring case.
		/// </summary>
		public bool Contains(string fileOrUrl)
		{
			foreach (Thumb t in this)
			{
				if (string.Compare(t.UrlOrFileName, fileOrUrl, true)==0)
					return true;
			}
			return false;
		}
				
		private void lb_MouseEnter(object sender, EventArgs e)
		{
		}
		
		private void lb_MouseLeave(object sender, EventArgs e)
		{
		}
	}
}
