/*
 * Shows the captured supporting documents as a grid. Each cell decodes a base64 image into a
 * bitmap and shows it with the document's name and a delete button. Cells are inflated once and
 * then recycled, so each delete button carries a tag holding the position it is bound to now, and
 * its click handler is attached only on the first bind. A click removes the entry at that position
 * from both the adapter's list and UserEnrolRequest.SecondaryDocuments, then NotifyDataSetChanged
 * rebinds the cells. Every cell's handler shares previousNum and executed, so at most one removal
 * happens per click until GetView runs again.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Widget;
using static FennoMex.BusinessLogic.Shared;
using Android.Net;
using Android.Graphics;
using Android.Views;
using static Android.Graphics.ImageDecoder;
using Microsoft.AppCenter.Crashes;
using FennoMex.Common;

namespace FennoMex.Droid.Adapters
{
    /// <summary>
    /// One supporting document: its display name and its image as a base64 string, which GetView
    /// decodes for each cell.
    /// </summary>
    class Document
    {
        string image;
        string name;

        public Document(string name, string image)
        {
            this.image = image;
            this.name = name;
        }

        public string Image
        {
            get { return image; }
        }

        public string Name
        {
            get { return name; }
        }


    }

    class CustomGridviewAdapter : BaseAdapter
    {
        Context context;
        /// <summary>
        /// The caller's list reference is kept, not copied, so removals made by the delete handler
        /// are seen by whoever passed it in.
        /// </summary>
        Android.Runtime.JavaList<Document> supportingDocs;
        LayoutInflater layoutInflater;
        /// <summary>
        /// Position of the last removed document; -1 means nothing has been removed yet.
        /// </summary>
        int previousNum = -1;
        /// <summary>
        /// Set after a removal so no other handler removes in the same round; GetView sets it back
        /// to false.
        /// </summary>
        bool executed = false;

        public CustomGridviewAdapter(Android.Runtime.JavaList<Document> supportingDocuments, Context context)
        {
            supportingDocs = supportingDocuments;
            this.context = context;
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return supportingDocs.Get(position);
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // The inflater is looked up once, on the first bind, and reused after that.
            if (layoutInflater == null)
            {
                layoutInflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            }

            if (convertView == null)
            {
                convertView = layoutInflater.Inflate(Resource.Layout.adapter_capture_supporting_docs, parent, false);
            }

            var image = convertView.FindViewById<ImageView>(Resource.Id.imageViewSteps);
            var text = convertView.FindViewById<TextView>(Resource.Id.textViewSteps);
            var btnDelete = convertView.FindViewById<Button>(Resource.Id.btnDelete);
            // A recycled button already has its handler; the tag holds the position it is bound to now.
            bool hasDeleteHandler = btnDelete.GetTag(Resource.Id.btnDelete) != null;
            btnDelete.SetTag(Resource.Id.btnDelete, GetItemId(position));

            try
            {
                // One handler per button; executed lets it remove only one document per click
                // until the next bind.
                if (!hasDeleteHandler)
                btnDelete.Click += delegate (object sender, EventArgs e)
                {
                    // The position is read from the tag at click time rather than captured,
                    // because the recycled view may now show another row.
                    int btnPosition = (int)btnDelete.GetTag(Resource.Id.btnDelete);
                    int boundPosition = btnPosition;

                    // Once the list is empty after removing index 0, previousNum is cleared so the
                    // next click is not treated as a repeat.
                    if (supportingDocs.Count == 0 && previousNum == 0)
                        previousNum = -1;
                    // With two documents left and a tag of 3, btnPosition becomes 2 while
                    // boundPosition stays 3, so the check below removes nothing.
                    if (supportingDocs.Count + 1 == btnPosition)
                        btnPosition--;

                    if (previousNum != btnPosition)
                    {
                        // Only the clicked row's bound position removes anything.
                        if (btnPosition == boundPosition && executed == false)
                        {
                            supportingDocs.Remove(supportingDocs[btnPosition]);
                            // The same index is removed here so SecondaryDocuments stays aligned
                            // with the grid by position.
                            UserEnrolRequest.SecondaryDocuments.Remove(UserEnrolRequest.SecondaryDocuments[boundPosition]);
                            // Rebinding retags every visible button and resets executed.
                            NotifyDataSetChanged();
                            previousNum = btnPosition;
                            this.executed = true;
                        }
                    }
                    else
                    {
                        // A click on the position that was last removed only needs the list to
                        // still be at least that long.
                        if (supportingDocs.Count >= btnPosition && executed == false)
                        {
                            supportingDocs.Remove(supportingDocs[btnPosition]);
                            UserEnrolRequest.SecondaryDocuments.Remove(UserEnrolRequest.SecondaryDocuments[boundPosition]);
                            NotifyDataSetChanged();
                            previousNum = btnPosition;
                            this.executed = true;
                        }
                    }
                };
                // Runs on every bind, so after NotifyDataSetChanged the next click can remove
                // again.
                executed = false;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                // Only attaching the handler is inside this try; the handler body runs later on a
                // click, outside it. Errors are sent to App Center with file, method and
                // environment.
                Crashes.TrackError(ex, new Dictionary<string, string>{
                          { "FileName", "CustomGridviewAdapter.cs"},
                            { "Method", "GetView"},
                            { "Environment", AppConstants.Environment},

                });
            }

            // FromBase64String throws FormatException when the stored image is not valid base64.
            var bm = System.Convert.FromBase64String(supportingDocs[position].Image);
            image.SetImageBitmap(BitmapFactory.DecodeByteArray(bm, 0, bm.Length));
            text.Text = supportingDocs[position].Name;
            return convertView;
        }

        public override int Count { get { return supportingDocs.Size(); } }


    }
}
