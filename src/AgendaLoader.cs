/*
 * Fetches an agenda PDF, keeps a copy in external storage and opens it in whatever installed app
 * handles PDFs. Load builds the cache path and makes sure the folder exists. It then opens the
 * cached file, reports that the device is offline, or downloads the file, writes it and opens it.
 * Refresh copies the cached file aside as ".old" and deletes it, so Load takes the download
 * branch. If no new file appears afterwards, Refresh puts the old copy back. Errors that Load
 * handles appear as dialogs and do not throw, so Refresh judges success only by whether the file
 * exists afterwards.
 */
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Support.V7.App;
using System;
using System.IO;
using System.Threading.Tasks;
using ModernHttpClient;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http;
using Android.Widget;

namespace Zalvitra
{
    /// <summary>
    /// Opens the agenda PDF cached at &lt;external storage&gt;/Zalvitra/agenda.pdf, downloading it
    /// first when it is missing and the device is online.
    /// </summary>
    public class AgendaLoader
    {
        /// <summary>
        /// A cached file always wins over isOnline, so an existing copy opens without any network
        /// access. A download is tried only when no file exists and the caller reports the device
        /// as online.
        /// </summary>
        public async Task Load(Context context, bool isOnline)
        {
            var sdCard = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
            var directoryPath = "Zalvitra";
            var fileName = "agenda.pdf";
            var localPath = System.IO.Path.Combine(sdCard, directoryPath, fileName);

            try
            {
                // Any exception while creating the folder, such as denied storage access, ends
                // Load with a dialog before the cache is checked.
                if (!Directory.Exists(System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Zalvitra")))
                    Directory.CreateDirectory(System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Zalvitra"));
            }
            catch (Exception)
            {
                ShowAgendaError(context, "Błąd Uprawnień", "Aplikacja nie ma praw do zapisu na urządzeniu.");
                return;
            }

            if (File.Exists(localPath))
            {
                Java.IO.File file = new Java.IO.File(localPath);
                file.SetReadable(true);

                Android.Net.Uri path = Android.Net.Uri.FromFile(file);
                Intent objIntent = new Intent(Intent.ActionView);
                objIntent.SetDataAndType(path, "application/pdf");
                // NewTask lets StartActivity work even when the context is not an Activity.
                // ClearWhenTaskReset drops the viewer if the task is reset.
                objIntent.SetFlags(ActivityFlags.ClearWhenTaskReset | ActivityFlags.NewTask);

                try
                {
                    // Throws when no installed app handles application/pdf. That case becomes a
                    // dialog here.
                    context.StartActivity(objIntent);
                }
                catch (Exception)
                {
                    ShowAgendaError(context, "Błąd", "Brak odpowiedniego programu do obsługi dokumentu Agendy.");
                }
            }
            else if (!isOnline)
            {
                ShowAgendaError(context, "Błąd Połączenia", "Aktualnie nie można pobrać dokumentu Agendy.");
            }
            else
            {
                System.Uri url = new System.Uri("https://event-files.example/pliki/agenda.pdf");
                using HttpClient client = new HttpClient(new NativeMessageHandler());
                client.BaseAddress = url;

                byte[] fileBytes = new byte[] { };
                try
                {
                    // A network error or a non-success status throws here, so Load returns before
                    // writing anything and the path stays absent.
                    fileBytes = await client.GetByteArrayAsync(url);
                }
                catch (Exception)
                {
                    ShowAgendaError(context, "Błąd", "Aktualnie nie można pobrać dokumentu Agendy.");
                    return;
                }

                // Exceptions from this write are not caught in Load. They reach the caller, and
                // Refresh turns them into a toast.
                File.WriteAllBytes(localPath, fileBytes);

                Java.IO.File file = new Java.IO.File(localPath);
                if (file.Exists())
                {
                    file.SetReadable(true);

                    Android.Net.Uri path = Android.Net.Uri.FromFile(file);
                    Intent objIntent = new Intent(Intent.ActionView);
                    objIntent.SetDataAndType(path, "application/pdf");
                    objIntent.SetFlags(ActivityFlags.ClearWhenTaskReset | ActivityFlags.NewTask);

                    try
                    {
                        context.StartActivity(objIntent);
                    }
                    catch (Exception)
                    {
                        ShowAgendaError(context, "Błąd", "Brak odpowiedniego programu do obsługi dokumentu Agendy.");
                    }
                }
            }
        }
        public async Task Refresh(Context context, bool isOnline)
        {
            var sdCard = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
            var directoryPath = "Zalvitra";
            var fileName = "agenda.pdf";
            var localPath = System.IO.Path.Combine(sdCard, directoryPath, fileName);

            // Deleting first makes Load fall through to the download branch. The cached copy is
            // kept aside until a new file has been written.
            var keptPath = localPath + ".old";
            // Copying with overwrite set to true replaces any ".old" file left by an earlier run.
            if (File.Exists(localPath))
            {
                File.Copy(localPath, keptPath, true);
                Java.IO.File file = new Java.IO.File(localPath);
                file.Delete();
            }

            try
            {
                await Load(context, isOnline);
            }
            catch (Exception)
            {
                Android.Widget.Toast.MakeText(context, "Błąd procesu odświeżania Agendy.", ToastLength.Short).Show();
                return;
            }

            // Load shows its own dialogs and returns normally on the errors it handles. When it
            // wrote no new file, the cached copy is put back and no success toast is shown.
            if (!File.Exists(localPath))
            {
                // A copy exists only if a cached file was there before the refresh. Without one,
                // the user sees only Load's dialog.
                if (File.Exists(keptPath))
                    File.Move(keptPath, localPath);
                return;
            }

            // The old copy is removed only once a new file exists. File.Delete does nothing when
            // no old copy was made.
            File.Delete(keptPath);
            Android.Widget.Toast.MakeText(context, "Plik Agendy został odświeżony.", ToastLength.Short).Show();
        }


        /// <summary>
        /// The dialog cannot be dismissed by tapping outside it, and its OK button only closes it.
        /// Showing it does not wait for the user, so the calling code carries on immediately.
        /// </summary>
        void ShowAgendaError(Context context, string title, string message)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(context);
            builder.SetTitle(title);
            builder.SetMessage(message);
            builder.SetCancelable(false);
            builder.SetPositiveButton("OK", (sender, e) => { }); // no-op
            builder.Show();
        }
    }
}
