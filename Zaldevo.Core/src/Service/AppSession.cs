using System;
using MvvmCross.ViewModels;

namespace Zaldevo.Core.Service
{
    /// <summary>
    /// Process-wide static session state; Data is replaced wholesale on restore, so never cache the
    /// Data reference across a reload.
    /// </summary>
    public class AppSession
    {       
  
        /// <summary>
        /// indicates wether user is logged in or not.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public static bool IsAuthenticated { get; set; } = false;

        /// <summary>
        /// toggle visibility of account and bonus balances
        /// </summary>
        public static bool IsAccountVisible { get; set; } = true;

        /// <summary>
        /// Data starts non-null so HasSecureId and the SecureId setter, which dereference it
        /// without a null check, work before any Load or restore.
        /// </summary>
        static AppSession()
        {
            Data = new AppSessionData();
        }
           
        /// <summary>
        /// app session object
        /// </summary>
        public static AppSessionData Data { get; set; }

        /// <summary>
        /// indicates wether we have succesfully contacted Api (first)
        /// </summary>
        public static bool ApiStarted { get; set; }

        /// <summary>
        /// identifies player.
        /// </summary>        
        public static string SecureId
        {
            get
            {
                return Data?.SecureId;
            }
            set
            {
                Data.SecureId = value;
            }
        }

        /// <summary>
        /// secure id is not empty
        /// </summary>
        public static bool HasSecureId
        {
            get
            {
                return !string.IsNullOrEmpty(Data.SecureId);
            }
        }
      
        /// <summary>
        /// indicates wether app is online or offline
        /// </summary>
        public static NetworkServiceStatus ServiceStatus { get; set; }
      
        /// <summary>
        /// whether to enroll/subscribe to server only happen at a time. This variable is used to 
        /// indicate wether player is sucessfully enrolled
        /// 
        /// </summary>
        public static bool SubscribeLater { get; set; }

        /// <summary>
        /// save state to bundle. called from MainActivity on PCL, see BaseViewModel
        /// </summary>
        /// <param name="bundle"></param>
        public static void SaveStateToBundle(IMvxBundle bundle)
        {  
          // Only non-JsonIgnore members are written, so accounts, bonuses, primary account and
          // IsAuthenticated are not carried through a bundle.
          bundle.Data["AppSession"] = Newtonsoft.Json.JsonConvert.SerializeObject(Data);         
        }

      
        public static bool IsRestored { get; set; }

        /// <summary>
        /// called from mainactivity when recovering from ondestroy, see BaseViewModel
        /// and Zaldevo.Droid.MainActivity partial code
        /// </summary>
        /// <param name="state"></param>
        public static void ReloadFromBundle(IMvxBundle state)
        {
            // Throws if the bundle has no "AppSession" key; call only with a bundle written by
            // SaveStateToBundle.
            var j = state.Data["AppSession"];
            
            var d = Newtonsoft.Json.JsonConvert.DeserializeObject<AppSessionData>(j);

            // A JSON "null" payload leaves the current Data in place.
            if (d != null)
            {
                Data = d;
            }
        }

        /// <summary>
        /// load from local store.
        /// </summary>
        /// <param name="settings"></param>
        public static void Load(Cheesebaron.MvxPlugins.Settings.ISettings settings)
        {            
          var json = settings.GetValue<string>("__appsession__");
            // An empty or missing stored value leaves Data and IsRestored unchanged.
            if (!String.IsNullOrEmpty(json))
            {
                var appsession = Newtonsoft.Json.JsonConvert.DeserializeObject<AppSessionData>(json);

                if (appsession != null)
                {
                    Data = appsession;
                    IsRestored = true;
                }
                else
                {
                    // Stored JSON that deserializes to null marks the session as not restored
                    // while keeping the current Data.
                    IsRestored = false;
                }
            }           
        }

        /// <summary>
        /// save to local store
        /// </summary>
        /// <param name="settings"></param>
        public static void Save(Cheesebaron.MvxPlugins.Settings.ISettings settings)
        {            
            var serialized = Newtonsoft.Json.JsonConvert.SerializeObject(Data);
            
              // Same key as Load reads; changing it orphans previously saved sessions.
              settings.AddOrUpdateValue("__appsession__", serialized);             
        }

    }
}
