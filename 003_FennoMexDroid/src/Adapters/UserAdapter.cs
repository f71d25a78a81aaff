/*
 * Binds a list of PersonResponseModel to rows showing the person's full name, ID number and a
 * fixed "Active" label. Recycled row views are reused, and the fields are looked up again on each
 * bind.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using FennoMex.ServiceModel.Model;

namespace FennoMex.Droid.Adapters
{
    public class UserAdapter : BaseAdapter<PersonResponseModel>
    {
        private Activity context;
        private List<PersonResponseModel> list;
        class MyViewHolder : Java.Lang.Object
        {
            public TextView lblFullName { get; set; }
            public TextView lblIdNumber { get; set; }
            public TextView lblState { get; set; }
        }

        /// <summary>
        /// Keeps the caller's list reference, so Count follows later changes to that list.
        /// </summary>
        public UserAdapter(Activity _context, List<PersonResponseModel> people) : base()
        {
            context = _context;
            list = people;
            // Starts as an empty model; each GetView replaces it with the row being bound.
            CurrentItem = new PersonResponseModel();
        }

        private PersonResponseModel CurrentItem
        {
            get;
            set;
        }

        public override int Count => list.Count;
        public override long GetItemId(int position) => position;
        /// <summary>
        /// Returns the position itself; the typed indexer below gives the model.
        /// </summary>
        public override Java.Lang.Object GetItem(int position) => position;
        public override PersonResponseModel this[int index] => list[index];

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            try
            {
                if (view == null)
                {
                    view = context.LayoutInflater.Inflate(Resource.Layout.adapter_user_details, parent, false);
                }

                // Throws ArgumentOutOfRangeException for a position outside the list, which the
                // catch below handles.
                CurrentItem = this[position];




                view.FindViewById<TextView>(Resource.Id.lblFullName).Text = $"{CurrentItem.FirstName } {CurrentItem.LastName}";
                view.FindViewById<TextView>(Resource.Id.lblIdNumber).Text = CurrentItem.IDNumber;
                view.FindViewById<TextView>(Resource.Id.lblState).Text = "Active";
                return view;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return view;
            }
        }
    }
}
