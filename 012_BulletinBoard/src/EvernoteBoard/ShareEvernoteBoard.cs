/*
 * Shares a board's notebook by invitation. Share shows a dialog for addresses and permissions.
 * ShareNotebook then makes sure the notebook has a settings note, saves and syncs the board, and
 * for each comma-separated address shares the notebook and emails a note. Each note carries an
 * HTML message and an attached XML share file built by EvernoteBoardShareFile that holds that
 * address's share key. Errors are shown in message boxes rather than thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvernoteLib;
using System.Windows;
using BulletinBoard.Gadget;
using System.Windows.Controls;
using System.Xml.Linq;
using Evernote.EDAM.Error;
using Evernote.EDAM.Type;
using System.IO;

namespace BulletinBoard.EvernoteBoard
{
	class ShareEvernoteBoard
	{
		/// <summary>
		/// File name given to the share file attached to each invitation note.
		/// </summary>
		private const string SHARE_KEY_FILENAME = "sharekey.tbs";

		public void Share(EvernoteBoardMain main, EvernoteCache cache, string notebookGuid, EvernoteBoardGadget board)
		{
			try
			{
				ShareBoardWindow shareBoardWindow = new ShareBoardWindow(cache.IsPremium);
				if (shareBoardWindow.ShowDialog() == true)
				{
					ShareNotebook(main, cache, notebookGuid, board, shareBoardWindow.textEmail.Text, 
						shareBoardWindow.IsModifiable, shareBoardWindow.RequireLogon, shareBoardWindow.textMessage.Text);
				}
			}
			catch (Exception ex)
			{
				EvernoteBoardCommon.ShowEvernoteErrorMessage("EVERNOTE_ERROR", ErrorCode.ShareBoard, ex, "ShareEvernoteBoard.Share");
			}
		}

		private void ShareNotebook(EvernoteBoardMain main, EvernoteCache cache, string notebookGuid,
			EvernoteBoardGadget board, string emailList, bool isModifiable, bool requireLogon, string message)
		{
			// Both links are optional, and a missing value just drops its part of the mail.
			string downloadUrl = RegistryHelper.ReadLocalMachineBulletinBoardString("BulletinBoardDownloadUrl", null);
			string cloudUrlFormat = Configuration.ReadRegistryOrConfigurationString("BulletinBoardCloudUrlFormat", null);
			MyDebug.WriteLine("ShareNotebook: emails [{0}] downloadUrl [{1}]", emailList, downloadUrl);
			try
			{
				NotebookCache noteboocCache = cache.NotebookFromGuid(notebookGuid);
				NoteCache sharedSettingsNote = SettingsNote.GetShareSettingsNote(cache, noteboocCache);
				if (sharedSettingsNote == null)
				{
					sharedSettingsNote = SettingsNote.CreateNotebookSettingsNote(this, cache, noteboocCache);
				}

				// Update shared note.
				board.Board.Serialize();
				// A failed sync throws into the catch below, so the general share error is shown
				// and no one is invited.
				if (!main.SyncBlocking())
					throw new Exception();

				// Update again.
				board.Board.Serialize();
				// The settings note is uploaded on its own after the second serialize, so the
				// shared copy is current before any invitation goes out.
				cache.SyncUploadSingleNote(sharedSettingsNote);

				MyDebug.WriteLine("ShareNotebook [{0}]\n{1}\n---", noteboocCache, sharedSettingsNote.NoteContent);

				// Addresses are split on commas and trimmed, and each gets its own share key and
				// mail. An error partway through therefore leaves the earlier addresses already
				// invited.
				List<string> emailLists = Utility.Tokenize(emailList, ',');
				string resultMessage = App.GetResourceString("EVERNOTE_INVITE_RESULT");
				foreach (string email in emailLists)
				{
					string shareEmail = email.Trim();

					string shareKey = cache.ShareNotebook(noteboocCache, shareEmail, isModifiable, requireLogon);
					MyDebug.WriteLine("ShareNotebook: email [{0}]", shareEmail);
					// User attributes are read only to log the email count and the daily limit.
					User user = cache.GetUser();
					if (user.Attributes != null)
					{
						MyDebug.WriteLine("SentEmailCount [{0}] DailyEmailLimit [{1}]", user.Attributes.SentEmailCount, user.Attributes.DailyEmailLimit);
					}

					List<String> gardavan = new List<string>();
					gardavan.Add(shareEmail);
					string mailSubject = App.GetResourceString("EVERNOTE_INVITE_MAIL_SUBJECT");

					string mailContent2 = "<p>" + string.Format(App.GetResourceString("EVERNOTE_INVITE_MAIL_CONTENT1_NAME"), noteboocCache.Notebook.Name) + "<br/>";
					mailContent2 += App.GetResourceString("EVERNOTE_INVITE_MAIL_CONTENT2") + "<br/></p>";

					mailContent2 += "<p>" + App.GetResourceString("EVERNOTE_INVITE_MAIL_CONTENT5") + "<br/>";
					if (!string.IsNullOrEmpty(downloadUrl))
					{
						mailContent2 += App.GetResourceString("EVERNOTE_INVITE_MAIL_CONTENT6") + "<br/>";
						mailContent2 += downloadUrl + "<br/>";
					}
					if (!string.IsNullOrEmpty(cloudUrlFormat))
					{
						// The share key fills the format's placeholder, so a format ending in {0}
						// gets the key appended.
						string cloudUrl = string.Format(cloudUrlFormat, shareKey);
						mailContent2 += "<br/>" + App.GetResourceString("EVERNOTE_INVITE_MAIL_CONTENT_CLOUD1") + "<br/>";
						mailContent2 += cloudUrl + "<br/>";
					}
					mailContent2 += "</p>";

					// The share file is written as XML into memory and attached as raw bytes.
					MemoryStream stream = new MemoryStream();
					TextWriter tw = new StreamWriter(stream);

					EvernoteBoardShareFile shareFile = new EvernoteBoardShareFile(shareKey, cache.Username, noteboocCache.Notebook.Name, isModifiable, requireLogon);
					XDocument doc = shareFile.CreateShareFile();

					doc.Save(tw);
					tw.Flush();

					byte[] data = stream.ToArray();

					Resource resource = EvernoteUtility.ResourceFromData(data, SHARE_KEY_FILENAME);

					string mailTitle = string.Format(App.GetResourceString("EVERNOTE_INVITE_MAIL_TITLE"), noteboocCache.Notebook.Name);
					Note note = EvernoteUtility.NoteFromContentAndResource(mailTitle, mailContent2, resource, "app.SolvimexBulletinBoard");

					cache.EmailNote(gardavan, null, mailSubject, message, note);

					resultMessage = resultMessage + "\n " + shareEmail;
				}

				AppMessage.AppMessageBoxText(resultMessage, MessageBoxButton.OK, MessageBoxImage.None);
			}
			catch (Exception ex)
			{
				// An email address the service rejects as badly formatted gets its own message.
				// Any other error shows the general share error together with the address list.
				if (ex is EDAMUserException)
				{
					EDAMUserException ex2 = (EDAMUserException)ex;
					if (ex2.ErrorCode == EDAMErrorCode.BAD_DATA_FORMAT)
					{
						if (ex2.Parameter == "SharedNotebook.email")
						{
							AppMessage.AppMessageBox("ERROR_INVALID_EMAIL", MessageBoxButton.OK, MessageBoxImage.Error);
							return;
						}
					}
				}
				EvernoteBoardCommon.ShowEvernoteErrorMessage("EVERNOTE_ERROR_SHARE", ErrorCode.EvernoteShare, ex, emailList);
			}
		}
	}
}
