/*
 * Finds devices by UDP broadcast, lists them in a tree and sends set-up commands to them. A search
 * clears the tree and runs SendSearchIPv4 on a worker thread. That method broadcasts two request
 * forms to port 30303 and reads replies until 3 seconds pass with none. Each reply that is not its
 * own echo goes to NewDeviceMessage, which keeps devices flagged Lite in Devices and rebuilds
 * their tree node through UpdateTree on the UI thread. Selecting a device enables Set-up.
 * ConfigureDevice then builds a command from the dialog and the tree, and SendSetup broadcasts it
 * and waits for an acknowledgement. Socket failures from any worker are reported through
 * SocketError.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Resources;
using System.IO;
using LogFile;

namespace NotionLiteBaseUtil
{
	public partial class NotionLiteBaseUtil : Form
	{
		/// <summary>
		/// Every localized label and status text is looked up through this. It is created in the
		/// constructor, so reading it before the first form exists gives null.
		/// </summary>
		public static ResourceManager LocRM { get; private set; }
		#region Private Constants
		/// <summary>
		/// First line of every set-up command. ConfigureDevice puts it before the MAC line and the
		/// JSON body.
		/// </summary>
		private const string CommandProofString = "ZALVERO Ltd Notion IP Settings Command\r\n";
		#endregion

		#region Private Class Variables
		/// <summary>
		/// Emptied at the start of each search, along with the tree.
		/// </summary>
		private ConcurrentDictionary<string, FeatureFlags> baseFeatureFlags = new ConcurrentDictionary<string, FeatureFlags>();

		#endregion

		#region Constructors
		public NotionLiteBaseUtil()
		{
			// GetString on this manager returns null for a key the resources lack, so a missing
			// key shows as an empty label rather than an error.
			LocRM = new ResourceManager("NotionLiteBaseUtil.NotionLiteBaseUtilStrings", typeof(NotionLiteBaseUtil).Assembly);
			// Replies are handled on worker threads, so the device table must be safe for
			// concurrent writes.
			Devices = new ConcurrentDictionary<string, DiscoveryMessage>();

			InitializeComponent();
			// UpdateTree and the search handler find this node by the key "root", so it must exist
			// before any reply is added.
			this.devicesTreeView.Nodes.Add("root", NotionLiteBaseUtil.LocRM.GetString("Devices"));
		}
		#endregion


		/// <summary>
		/// Keyed by each device's reported host name, which is also the Name of its tree node.
		/// </summary>
		private ConcurrentDictionary<string, DiscoveryMessage> Devices { get; set; }

		/// <summary>
		/// The client binds to this port and also broadcasts to it, so it receives its own requests
		/// as well as device replies.
		/// </summary>
		private int SearchPort { get { return 30303; } }

		/// <summary>
		/// Parsed from the application settings on each read, so a changed setting applies to the
		/// next search or set-up.
		/// </summary>
		private IPAddress BroadcastAddress { get { return IPAddress.Parse(Properties.Settings.Default.BroadcastAddress); } }

		/// <summary>
		/// Used only by the SendSetup overload that connects over TCP to a given address.
		/// </summary>
		private int DataPort { get { return 51123; } }

		/// <summary>
		/// Older request form. Both forms are sent on each search, and a reply containing either
		/// one is treated as an echo.
		/// </summary>
		private byte[] SearchRequestLegacy { get { return Encoding.ASCII.GetBytes("Discovery: Who is out there?\x0\n"); } }

		private byte[] SearchRequest { get { return Encoding.ASCII.GetBytes("ZALVERO Ltd Notion IP Settings Discovery\r\n"); } }

		#region Form Methods

		/// <summary>
		/// Both menu items stay disabled while the search holds the port. Afterwards only Search is
		/// re-enabled; Set-up waits until a device node is selected.
		/// </summary>
		private async void searchToolStripMenuItem_Click(object sender, EventArgs e)
		{
			searchToolStripMenuItem.Enabled = false;
			setupToolStripMenuItem.Enabled = false;
			statusLabel.Text = NotionLiteBaseUtil.LocRM.GetString("Searching");
			devicesTreeView.Nodes.Clear();
			devicesTreeView.Nodes.Add("root", NotionLiteBaseUtil.LocRM.GetString("Devices"));
			baseFeatureFlags.Clear();
			// Task.Run keeps the receive loop off the UI thread. The result is true only when the
			// loop ends by timeout, and false when a caught socket error ends it.
			bool completed = await Task.Run(() => SendSearchIPv4());
			if (completed)
			{
				statusLabel.Text = NotionLiteBaseUtil.LocRM.GetString("SearchCompleted");
			}
			else
			{
				statusLabel.Text = NotionLiteBaseUtil.LocRM.GetString("SearchError");
			}
			searchToolStripMenuItem.Enabled = true;
		}


		private void exitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
		{
		}

		/// <summary>
		/// May be called from a worker thread, so it re-invokes itself on the UI thread. Invoke
		/// waits, which means the failing search stays blocked until the message box is closed.
		/// ObjectDisposedException is logged but shows no box.
		/// </summary>
		private void SocketError(string message, Exception ex)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new Action<string, Exception>(SocketError), new object[] { message, ex });
				return;
			}
			CLogFile.WriteError("UDPBroadcast " + ex.Message);
			if (!(ex is ObjectDisposedException))
			{
				MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Sends the legacy request and then the current one, then reads replies until no datagram
		/// arrives for 3 seconds. For example, with three replies 1 second apart, the loop ends
		/// about 3 seconds after the last reply.
		/// </summary>
		private async Task<bool> SendSearchIPv4()
		{
			bool result = false;
			try
			{
				IPEndPoint searchReply = new IPEndPoint(IPAddress.Any, this.SearchPort);
				var client = new UdpClient(searchReply);

				try
				{
					await client.SendAsync(this.SearchRequestLegacy, this.SearchRequestLegacy.Length, new IPEndPoint(this.BroadcastAddress, this.SearchPort));
					await client.SendAsync(this.SearchRequest, this.SearchRequest.Length, new IPEndPoint(this.BroadcastAddress, this.SearchPort));
					string foundThis = Encoding.ASCII.GetString(this.SearchRequest);
					string foundThisLegacy = Encoding.ASCII.GetString(this.SearchRequestLegacy);
					while (true)
					{
						Task<UdpReceiveResult> receiveResult = client.ReceiveAsync();
						// When the delay wins, the pending receive is abandoned, and disposing the
						// client in the finally block closes the socket under it.
						if (await Task.WhenAny(receiveResult, Task.Delay(3000)) != receiveResult)
						{
							// Timeout
							result = true;
							break;
						}

						// Check this isn't what we sent out...
						if (receiveResult.IsCompleted)
						{
							string foundThat = Encoding.ASCII.GetString(receiveResult.Result.Buffer, 0, receiveResult.Result.Buffer.Length);
							// The client listens on the port it broadcast to, so it hears its own
							// two requests. Those, and any reply that contains either request
							// text, are skipped.
							if (foundThat.Contains(foundThis) || foundThat.Contains(foundThisLegacy))
							{
								// Found what was sent
								continue;
							}
							this.NewDeviceMessage(receiveResult.Result.Buffer);
						}
					}
				}
				finally
				{
					if (client != null)
					{
						client.Dispose();
					}
				}
			}
			catch (SocketException ex)
			{
				SocketError(ex.Message, ex);
			}
			catch (IOException ex)
			{
				SocketError(ex.Message, ex);
			}
			catch (ObjectDisposedException ex)
			{
				SocketError(ex.Message, ex);
			}

			return result;
		}

		/// <summary>
		/// Works like the IPv4 search, but joins the multicast group FF03::1 and sends only the
		/// current request form. Replies shorter than 35 bytes are dropped before the echo check.
		/// </summary>
		private async Task<bool> SendSearchIPv6()
		{
			bool result = false;
			try
			{
				var client = new UdpClient(this.SearchPort, AddressFamily.InterNetworkV6);

				try
				{
					IPAddress linkLocal = IPAddress.Parse("FF03::1");
					var mCast = new IPv6MulticastOption(linkLocal);
					// An IPv6MulticastOption built from the group alone has an interface index of
					// 0, which lets the system choose the interface.
					client.JoinMulticastGroup((int)mCast.InterfaceIndex, mCast.Group);

					// Who is out there?
					IPEndPoint ep = new IPEndPoint(mCast.Group, this.SearchPort);
					await client.SendAsync(this.SearchRequest, this.SearchRequest.Length, ep);
					string foundThis = Encoding.ASCII.GetString(this.SearchRequest);
					while (true)
					{
						Task<UdpReceiveResult> receiveResult = client.ReceiveAsync();
						if (await Task.WhenAny(receiveResult, Task.Delay(3000)) != receiveResult)
						{
							// Timeout
							result = true;
							break;
						}

						// Check this is what we seek
						if (receiveResult.IsCompleted)
						{
							if (receiveResult.Result.Buffer.Length < 35)
							{
								// Too short to parse?..
								continue;
							}
							string foundThat = Encoding.ASCII.GetString(receiveResult.Result.Buffer, 0, receiveResult.Result.Buffer.Length);
							if (foundThat.Contains(foundThis))
							{
								// Found what was sent
								continue;
							}
							this.NewDeviceMessage(receiveResult.Result.Buffer);
						}
					}
				}
				finally
				{
					if (client != null)
					{
						client.Dispose();
					}
				}
			}
			catch (SocketException ex)
			{
				SocketError(ex.Message, ex);
			}
			catch (IOException ex)
			{
				SocketError(ex.Message, ex);
			}
			catch (ObjectDisposedException ex)
			{
				SocketError(ex.Message, ex);
			}

			return result;
		}

		/// <summary>
		/// Truncated replies and replies without the Lite flag are ignored. A repeat reply from the
		/// same host name replaces the stored entry and rebuilds that device's node.
		/// </summary>
		private void NewDeviceMessage(byte[] raw)
		{
			var reply = new DiscoveryMessage(raw);
			if (!reply.IsTruncated)
			{
				if (reply.Flags.HasFlag(FeatureFlags.Lite))
				{
					// Record this result, update as necessary
					if (this.Devices.ContainsKey(reply.HostName))
					{
						this.Devices[reply.HostName] = reply;
					}
					else
					{
						this.Devices.TryAdd(reply.HostName, reply);
					}

					this.UpdateTree(reply);
				}
			}
		}

		/// <summary>
		/// Both menu items are disabled while the dialog and the send are in progress, and the
		/// finally block re-enables them.
		/// </summary>
		private async void ConfigureDevice()
		{
			this.setupToolStripMenuItem.Enabled = this.searchToolStripMenuItem.Enabled = false;

			try
			{
				TreeNode selectedNode = this.devicesTreeView.SelectedNode;
				// Climbs to level 1, the device node, so selecting its MAC, IP or address child
				// configures the same device. For example, an ipv4 node at level 3 goes up to ip
				// at level 2, then to the device at level 1.
				while (selectedNode.Level > 1)
				{
					selectedNode = selectedNode.Parent;
				}

				if (this.Devices.ContainsKey(selectedNode.Name))
				{
					DiscoveryMessage reply = this.Devices[selectedNode.Name];
					ConfigureDialog dlg = new ConfigureDialog(reply.Flags);
					dlg.IPv4 = reply.IPv4Address;
					dlg.IPv6 = reply.IPv6Address;
					// The dialog is shown only when the device reported at least one address.
					if ((dlg.IPv4 != null || dlg.IPv6 != null)
						&& (dlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK))
					{
						// Builds three parts: the proof line, which ends in CRLF; the MAC line;
						// and the JSON body. The value passed as the serial number is the node's
						// Name, which is the host name key.
						string cmd = CommandProofString + this.GetMac(selectedNode) + "\r\n" + this.BuildSetupMessage(dlg, this.GetSerialNumber(selectedNode));
						byte[] cmdBytes = Encoding.ASCII.GetBytes(cmd);

						if (await this.SendSetup(cmdBytes))
						{
							MessageBox.Show(this, NotionLiteBaseUtil.LocRM.GetString("SetupComplete"), NotionLiteBaseUtil.LocRM.GetString("Done"), MessageBoxButtons.OK, MessageBoxIcon.Information);
						}
						else
						{
							MessageBox.Show(this, NotionLiteBaseUtil.LocRM.GetString("SetupFailed"), NotionLiteBaseUtil.LocRM.GetString("Failed"), MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
					}
				}
			}
			finally
			{
				this.setupToolStripMenuItem.Enabled = this.searchToolStripMenuItem.Enabled = true;
			}
		}

		/// <summary>
		/// Recovers the MAC by removing the localized prefix from the text that UpdateTree built as
		/// that prefix plus the MAC. Without a "mac" child it returns "unknown".
		/// </summary>
		private string GetMac(TreeNode selectedNode)
		{
			if (selectedNode.Nodes.ContainsKey("mac"))
			{
				return selectedNode.Nodes["mac"].Text.Substring(NotionLiteBaseUtil.LocRM.GetString("MACAddress").Length).Trim();
			}

			return "unknown";
		}

		/// <summary>
		/// Returns the node Name, which UpdateTree set to the host name, not the SerialNumber shown
		/// in the node text.
		/// </summary>
		private string GetSerialNumber(TreeNode selectedNode)
		{
			return selectedNode.Name;
		}

		private string BuildSetupMessage(ConfigureDialog dlg, string serialNumber)
		{
			// The doubled braces produce literal braces in String.Format output.
			string template = "{{\"url\":\"{0}\",\"port\":{1},\"bs\":\"{2}\",\"DHCP\":\"{3}\",\"baseIP\":\"{4}\",\"gateIP\":\"{5}\",\"dnsIP\":\"{6}\",\"mask\":\"{7}\"}}";
			return String.Format(template, "", 80, serialNumber, dlg.DhcpEnabled ? "ON" : "OFF", dlg.IP ?? IPAddress.None, dlg.GatewayAddress ?? IPAddress.None, dlg.DnsAddress ?? IPAddress.None, dlg.SubnetMask ?? IPAddress.None);
		}

		/// <summary>
		/// Broadcasts the command on the search port. Every datagram of 3 bytes or more is appended
		/// to one string, so an acknowledgement split across datagrams is still found. It returns
		/// true once the ack text appears, and false after 3 seconds of silence.
		/// </summary>
		private async Task<bool> SendSetup(byte[] setupData)
		{
			bool result = false;
			try
			{
				var client = new UdpClient(new IPEndPoint(IPAddress.Any, this.SearchPort));

				try
				{
					string response = "";
					await client.SendAsync(setupData, setupData.Length, new IPEndPoint(this.BroadcastAddress, this.SearchPort));
					while (true)
					{
						Task<UdpReceiveResult> bytesInRead = client.ReceiveAsync();
						if (await Task.WhenAny(bytesInRead, Task.Delay(3000)) != bytesInRead)
						{
							// Timeout
							break;
						}
						if (bytesInRead.IsCompleted)
						{
							if (bytesInRead.Result.Buffer.Length < 3)
							{
								// Too short... carry on
								continue;
							}
							// Add to the end of the response buffer
							response += Encoding.ASCII.GetString(bytesInRead.Result.Buffer, 0, bytesInRead.Result.Buffer.Length);
							if (response.Contains("{\"r\":\"ack\"}"))
							{
								result = true;
								break;
							}
						}
					}
				}
				finally
				{
					if (client != null)
					{
						client.Dispose();
					}
				}
			}
			catch (SocketException ex)
			{
				SocketError(ex.Message, ex);
			}
			catch (IOException ex)
			{
				SocketError(ex.Message, ex);
			}
			catch (ObjectDisposedException ex)
			{
				SocketError(ex.Message, ex);
			}

			return result;
		}

		/// <summary>
		/// Connect is synchronous, so the calling thread blocks until the connection succeeds or
		/// throws. Each read waits up to 3 seconds. The loop ends on the OK text, on the peer
		/// closing the stream, or on timeout.
		/// </summary>
		private async Task<bool> SendSetup(IPAddress target, byte[] setupData)
		{
			bool result = false;
			try
			{
				using (var client = new TcpClient(target.AddressFamily))
				{
					client.Connect(target, this.DataPort);
					if (client.Connected)
					{
						string response = "";
						using (var stream = client.GetStream())
						{
							// The buffer is sized to the socket's receive buffer. Each read
							// appends only the byte count it returns.
							byte[] responseData = new byte[client.ReceiveBufferSize];
							stream.Write(setupData, 0, setupData.Length);
							stream.ReadTimeout = 1000;
							while (true)
							{
								Task<int> bytesInRead = stream.ReadAsync(responseData, 0, responseData.Length);
								if (await Task.WhenAny(bytesInRead, Task.Delay(3000)) != bytesInRead)
								{
									// Timeout
									break;
								}
								if (bytesInRead.IsCompleted)
								{
									// A ReadAsync result of 0 means the peer closed the stream
									// without the OK reply, so no more will come.
									if (bytesInRead.Result <= 0)
									{
										break;
									}
									// Add to the end of the response buffer
									response += Encoding.ASCII.GetString(responseData, 0, bytesInRead.Result);
									if (response.Contains("{\"OK\":\"true\"}"))
									{
										result = true;
										break;
									}
								}
							}
						}
					}
				}
			}
			catch (SocketException ex)
			{
				SocketError(ex.Message, ex);
			}
			catch (IOException ex)
			{
				SocketError(ex.Message, ex);
			}
			catch (ObjectDisposedException ex)
			{
				SocketError(ex.Message, ex);
			}

			return result;
		}

		/// <summary>
		/// Reached from worker threads through NewDeviceMessage, and Invoke makes the search loop
		/// wait until the tree is updated. An existing node with the same host name is removed
		/// first, so each host name has one node. The device node's Name and its "mac" child are
		/// what ConfigureDevice and GetMac read back.
		/// </summary>
		private void UpdateTree(DiscoveryMessage reply)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new Action(() => { this.UpdateTree(reply); } ));
				return;
			}

			// Search for the device Node
			if (this.devicesTreeView.Nodes["root"].Nodes.ContainsKey(reply.HostName))
			{
				this.devicesTreeView.Nodes["root"].Nodes[reply.HostName].Remove();
			}

			TreeNode deviceNode = new TreeNode(NotionLiteBaseUtil.LocRM.GetString("SerialNumber") + reply.SerialNumber);
			TreeNode macNode = new TreeNode(NotionLiteBaseUtil.LocRM.GetString("MACAddress") + reply.MacAddress);
			TreeNode ipNode = new TreeNode(NotionLiteBaseUtil.LocRM.GetString("IPSettings"));
			deviceNode.Name = reply.HostName;
			macNode.Name = "mac";
			ipNode.Name = "ip";
			ipNode.Nodes.Add("ipv4", NotionLiteBaseUtil.LocRM.GetString("IPAddress") + reply.IPv4);
			ipNode.Nodes.Add("ipv6", NotionLiteBaseUtil.LocRM.GetString("IPAddress") + reply.IPv6);

			deviceNode.Nodes.Add(macNode);
			deviceNode.Nodes.Add(ipNode);
			this.devicesTreeView.Nodes["root"].Nodes.Add(deviceNode);

			if (macNode != null)
			{
				this.devicesTreeView.Nodes["root"].Expand();
			}
		}

		#endregion

		private void setupToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ConfigureDevice();
		}

		/// <summary>
		/// Level 0 is the root. Any deeper node can enable Set-up, because ConfigureDevice climbs
		/// to the device node.
		/// </summary>
		private void devicesTreeView_AfterSelect(object sender, TreeViewEventArgs e)
		{
			this.setupToolStripMenuItem.Enabled = this.devicesTreeView.SelectedNode.Level > 0;
		}

		private void devicesTreeView_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyData == (Keys.Control | Keys.C))
			{
				// Copy manually
				if (this.devicesTreeView.SelectedNode != null)
				{
					Clipboard.SetText(this.devicesTreeView.SelectedNode.Text);
				}

				// SuppressKeyPress also sets Handled, so the tree does no further processing of
				// Ctrl+C.
				e.SuppressKeyPress = true;
			}
		}
	}
}
