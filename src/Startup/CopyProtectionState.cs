/*
 * Runs an unlock check from two downloads: a compressed data file and its signature. The signature
 * is checked against the hash of the decompressed data, and the data is then scanned line by line
 * for the NoTag value and for the data request's own URL. When both are found the state removes
 * itself; otherwise the error text is drawn, with Retry and Exit buttons once no requests are
 * pending.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Startup
{
	public class CopyProtectionState : SceneState
	{
		public const string NoTag = null;
		public static Core.RsaVerifier signatureVerifier;
		private List<WWW> requests;
		private string errorText;

		public CopyProtectionState()
		{
		}

		#region rsa_keys

		/// <summary>
		/// Builds the shared verifier from the embedded public modulus and exponent, both parsed as
		/// base-16 numbers.
		/// </summary>
		static CopyProtectionState()
		{
			Core.HexNumber modulus = new Core.HexNumber("6A9AEF0A37194DC92E3158279721C85D79EEC2A40378818D507C4A73E13AE98E98DA5278ACA2B699087C30F6E94481647FBB235D1068CABEC94CDD6C9AE87A5D62AEB4440EE8F805E098212E6A57623D2BC602E29A9460FD53B754C772BA3EACFA00C43CA11040FCE5FC302160FDED1C76FF02D4910CB2FF0493EE4D45CEF601", 16);
			Core.HexNumber exponent = new Core.HexNumber("25", 16);
			signatureVerifier = new Core.RsaVerifier(exponent, modulus, false);
        }

		#endregion

		#region integrity_check

		public override void OnActivate()
		{
			base.OnActivate();
			this.StartDownloads();
		}

		public override void ResetSubstate()
		{
			base.ResetSubstate();

			if (this.errorText != null)
			{
				GUI.enabled = false;
				GUI.TextArea(new Rect(40, 40, 300, 50), this.errorText);
				GUI.enabled = true;

				// show buttons only on error
				if (this.requests == null || this.requests.Count == 0)
				{
					if (GUI.Button(new Rect(200, 160, 140, 90), "Retry Unlocking"))
					{
						this.StartDownloads();
					}

					if (GUI.Button(new Rect(40, 160, 140, 90), "Exit"))
					{
	                    Application.Quit();
					}
				}
			}
		}

		public override void Tick()
		{
			base.Tick();

			// Requests are null after a request error or a finished scan, which leaves only the
			// drawn error UI.
			if (this.requests == null || this.requests.Count == 0)
			{
				return;
			}

			foreach (var www in this.requests)
			{
				if (www.error != null)
				{
					this.errorText = www.error;
					this.requests = null;
					return;
				}
			}

			// A request error ends the attempt above; here Tick waits until every request reports
			// isDone.
			var wwwFinished =
                from www in this.requests
                where www.isDone
                select www;

			if (wwwFinished.Count() == requests.Count)
			{
				// Request order matters: index 0 is the data file, which is decompressed before
				// hashing, and index 1 is the signature.
				byte[] uncompressedData = ClientUpdate.Decompressor.Decompress(this.requests[0].bytes);
                byte[] signatureCompressedData = this.requests[1].bytes;

				if (!this.VerifySignature(uncompressedData, signatureCompressedData))
				{
					this.errorText = "Unlock failed, invalid signature";
					return;
				}

				var foundNoHashCode = false;
				var foundUrl = false;

				using (var stringReader = new StringReader(Encoding.UTF8.GetString(uncompressedData)))
				{
					while (true)
					{
						string curLine = stringReader.ReadLine();
						if (curLine == null)
						{
							break;
						}

						if (curLine.Equals(CopyProtectionState.NoTag))
						{
							foundNoHashCode = true;
						}

						if (curLine.Equals(this.requests[0].url))
						{
							foundUrl = true;
						}
					}
				}

				requests = null;
				if (foundNoHashCode && foundUrl)
				{
					this.RemoveSelf();
				}
				else
				{
					this.errorText = $"Unlock failed ({foundNoHashCode},{foundUrl})";
				}
			}
		}

		/// <summary>
		/// Hashes q, decrypts signature r into a buffer of the verifier's block size and compares
		/// byte by byte. For a hash of N bytes only the first N bytes of that buffer are checked,
		/// and any mismatch gives false.
		/// </summary>
		private bool VerifySignature(byte[] q, byte[] r)
		{
			var hasher = new Core.SignatureHasher();
			var hash = hasher.ComputeHash(q);
			var expectedSignature = new byte[signatureVerifier.GetBlockSize()];
			signatureVerifier.Decrypt(r, 0, expectedSignature, 0);
			return !hash.Where((b, i) => b != expectedSignature[i]).Any();
		}

		private void StartDownloads()
		{
            this.requests = new List<WWW>() {
				new WWW("http://updater.vendor.example/mobilecopyprotection.bin"),
				new WWW("http://updater.vendor.example/mobilecopyprotection.signature.bin") };
		}

		#endregion
	}
}
