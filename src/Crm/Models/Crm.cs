using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace NorvoNia.Crm.Models
{
    /// <summary>
    /// Singleton that holds the current item of each kind and raises PropertyChanged when one
    /// changes; all work runs on System.Timers callbacks, so setters can be called off the UI
    /// thread.
    /// </summary>
    public class Crm : INotifyPropertyChanged
    {
        public static Crm Instance = new Crm();

        public event PropertyChangedEventHandler PropertyChanged;

        private Notification _Notification;
        public Notification Notification
        {
            get { return _Notification; }
            set
            {
                // A dismissed item is ignored and the previous value kept, but null always clears
                // the slot.
                if (value != null && value.IsDismissed) // don't update the current Crm items if the new one is dismissed
                    return;
                // Equal non-null values are skipped so listeners are not re-notified for the same
                // item on each poll.
                if (value != null && value.Equals(_Notification))
                    return;
                _Notification = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Notification"));
            }
        }

        private PopUp _PopUp;
        public PopUp PopUp
        {
            get { return _PopUp; }
            set
            {
                if (value != null && value.IsDismissed) // don't update the current Crm items if the new one is dismissed
                    return;
                if (value != null && value.Equals(_PopUp))
                    return;
                _PopUp = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("PopUp"));
            }
        }


        private News _News;
        public News News
        {
            get { return _News; }
            set
            {
                // Unlike Notification and PopUp, a dismissed News value is still assigned.
                if (value != null && value.Equals(_News))
                    return;
                _News = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("News"));
            }
        }

        private TabSpawn _TabSpawn;
        public TabSpawn TabSpawn
        {
            get { return _TabSpawn; }
            set
            {
                // Dismissed TabSpawn values are still stored; callers check IsDismissed before
                // changing the tray icon.
                if (value != null && value.Equals(_TabSpawn))
                    return;
                _TabSpawn = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("TabSpawn"));
            }
        }

        // items list consumer interval
        private const int _CrmItemsListConsumerInterval = 1000 * 60 * 10; // 10 minutes
        // if this is true, notifications will be displayed one after another
        private bool _UseItemsList = true;
        /// Buffer for items that are waiting to be displayed. This is used in case if multiple notifications with different priorities come to the UI at the same time
        /// Then the highest priority one is displayed First, the rest goes to the list and then the next one is shown. The next item is selected from the list based on priority
        private List<Item> _CrmItemsList { get; set; } = new List<Item>();
        /// because items may be added/removed from multiple places asynchronously, a lock will be used to accees the list while adding or removing elements
        private Object _CrmItemsListLock = new Object();
        /// This timer is to consume the items quueued in the _CrmItemsList
        public System.Timers.Timer _CrmItemsListConsumer = new System.Timers.Timer(_CrmItemsListConsumerInterval);


        System.Timers.Timer _crmPollTimer = new System.Timers.Timer();

        /// <summary>
        /// Defaults are 90 minutes for polling and 10 minutes for the consumer; InitCrmPoller may
        /// override both from app settings.
        /// </summary>
        private Crm()
        {
            _crmPollTimer.Interval = 1000 * 60 * 90; // 90 minutes
            _CrmItemsListConsumer.Interval = _CrmItemsListConsumerInterval;
        }

        public void TrayIconClicked(object sender, MouseEventArgs e)
        {
            // Only a left click opens the suggested page; other buttons fall through to whatever
            // else handles the tray icon.
            if (e.Button != MouseButtons.Left) return;
            if (this.TabSpawn != null && this.TabSpawn.IsDismissed == false)
            {
                Api.OpenUrl(TabSpawn.Url);
                // After 1.5 s, the main window is activated only if the app window is the current
                // one.
                Util.SetTimeout(() =>
                {
                    if (((App)System.Windows.Application.Current).CurrentWindow != null && ((App)System.Windows.Application.Current).CurrentWindow == ((App)System.Windows.Application.Current).AppWindow)
                    {
                        ((App)System.Windows.Application.Current).ActivateMainWindow(true);
                    }
                }, 1500);
                // Marking it dismissed persists to local storage, so the same page is not offered
                // again after restart.
                this.TabSpawn.IsDismissed = true;
                TrayIconManager.Instance.ResetTrayIconSet();
            }
        }


        /// <summary>
        /// Initialize crm poller and start the timer
        /// </summary>
        private void InitCrmPoller()
        {
            // Settings are in seconds; a missing, unparsable or non-positive value keeps the
            // default, e.g. "300" gives 300000 ms.
            if (!String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["CRM_API_INTERVAL"]))
            {
                int interval = -1;
                Int32.TryParse(System.Configuration.ConfigurationManager.AppSettings["CRM_API_INTERVAL"], out interval);
                if (interval > 0) _crmPollTimer.Interval = interval * 1000;
            }

            if (!String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["CRM_CONSUMER_INTERVAL"]))
            {
                int cons_interval = -1;
                Int32.TryParse(System.Configuration.ConfigurationManager.AppSettings["CRM_CONSUMER_INTERVAL"], out cons_interval);
                if (cons_interval > 0) _CrmItemsListConsumer.Interval = cons_interval * 1000;
            }

            // Polling starts here but the consumer is only started after the first response
            // arrives in UpdateCrmItems.
            // Detaching first keeps a Start after Stop from attaching the timer handlers twice.
            _crmPollTimer.Elapsed -= _crmPollTimer_Elapsed;
            _crmPollTimer.Elapsed += _crmPollTimer_Elapsed;
            _crmPollTimer.Start();

            _CrmItemsListConsumer.Elapsed -= _CrmItemsQueueConsumer_Elapsed;
            _CrmItemsListConsumer.Elapsed += _CrmItemsQueueConsumer_Elapsed;

            // first item is produced almost immediately
            UpdateCrmItems("start");

            if (TrayIconManager.Instance != null)
            {
                // Detaching first keeps a repeated InitCrmPoller from attaching the click handler
                // twice.
                TrayIconManager.Instance.DetachClickEvent(TrayIconClicked);
                TrayIconManager.Instance.AttachToClickEvent(TrayIconClicked);
            }
        }

        /// <summary>
        /// The response may hold either a single object or an array under a key; both become an
        /// array, and a missing or null key gives an empty one.
        /// </summary>
        private Dictionary<string, object>[] GetCrmResponseArray(Dictionary<string, object> data, string property)
        {
            Dictionary<string, object>[] ret = new Dictionary<string, object>[0];
            if (data != null && data.ContainsKey(property) && data[property] != null)
            {
                if (data[property].GetType().IsArray)
                {
                    ret = (Dictionary<string, object>[])data[property];
                }
                else
                {
                    ret = new Dictionary<string, object>[] { (Dictionary<string, object>)data[property] };
                }
            }
            return ret;
        }

        /// <summary>
        /// reason is passed to the API so the first call is told apart from timer calls.
        /// </summary>
        private void UpdateCrmItems(string reason = "timer")
        {
            CrmApi.Instance.GetCrm(reason, (str, data) =>
            {
                // The consumer is paused while new items are queued so it cannot take from the
                // list halfway through this update; a poll without data leaves it running.
                if (_UseItemsList && data != null)
                    _CrmItemsListConsumer.Stop();

                if (data != null)
                {
                    // find the LAST NEW ITEM - based on a start date
                    News lastNews = GetCrmResponseArray(data, "news").Select(a => (News)new News().LoadFrom(a)).ToList().Max();
                    // find the LAST NEW ITEM - based on a start date
                    Notification lastNotification = GetCrmResponseArray(data, "notification").Select(a => (Notification)new Notification().LoadFrom(a)).ToList().Max();
                    // find the LAST NEW ITEM - based on a start date
                    // Max compares by StartDate, so the newest item of each kind wins; an empty
                    // list gives null.
                    PopUp latestPopup = GetCrmResponseArray(data, "popUp").Select(a => (PopUp)new PopUp().LoadFrom(a)).ToList().Max();

                    // find the LAST NEW ITEM - based on a start date
                    TabSpawn lastTabSpawn = GetCrmResponseArray(data, "tabSpawn").Select(a => (TabSpawn)new TabSpawn().LoadFrom(a)).ToList().Max();


                    // if the last item from the list is different than current - prepare it to be displayed
                    // the .Max() function returns null for an empty list, therefore don't allow empty items to be added
                    if (Notification == null || !Notification.Equals(lastNotification))
                    {
                        // ProduceCrmItem ignores null, so an empty kind adds nothing to the queue.
                        if (_UseItemsList)
                        {
                            ProduceCrmItem(lastNotification);
                        }
                        else
                        {
                            // Direct mode: a null here clears the current notification.
                            Notification = lastNotification;
                        }
                    }
                    if (News == null || !News.Equals(lastNews))
                    {
                        if (_UseItemsList)
                        {
                            ProduceCrmItem(lastNews);
                        }
                        else
                        {
                            News = lastNews;
                        }
                    }
                    if (PopUp == null || !PopUp.Equals(latestPopup))
                    {
                        // A popup is only shown after its Loaded event, so it is never assigned
                        // before Load completes.
                        if (latestPopup != null)
                        {
                            if (_UseItemsList)
                            {
                                ProduceCrmItem(latestPopup);
                            }
                            else
                            {
                                latestPopup.Loaded += (object sender, EventArgs e) =>
                                {
                                    // popup is found in the UpdateCrmItems() => check whether the popup is equal
                                    //  HOW IT WORKS: popup is found in the response - the condition checks whether this item is currently opened and if it's not it will be opened 
                                    PopUp = latestPopup;
                                };
                                latestPopup.Load();
                            }
                        }
                    }
                    if (TabSpawn == null || !TabSpawn.Equals(lastTabSpawn))
                    {
                        if (_UseItemsList)
                        {
                            ProduceCrmItem(lastTabSpawn);
                        }
                        else
                        {
                            TabSpawn = lastTabSpawn;
                            // The tray icon follows the stored value: a non-dismissed page sets
                            // the TabSpawn icon set, anything else resets it.
                            if (TabSpawn != null && TabSpawn.IsDismissed == false)
                            {
                                TrayIconManager.Instance.SetTrayIconSet(TrayIconSet.TabSpawn);
                            }
                            else
                            {
                                TrayIconManager.Instance.ResetTrayIconSet();
                            }
                        }
                    }

                    // if consumer is in use, use the consumer
                    if (_UseItemsList)
                    {
                        // One item is shown straight away, then one more per consumer interval.
                        ConsumerCrmItems();
                        _CrmItemsListConsumer.Start();
                    }
                }
            });
        }
        private void _crmPollTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // called on timer elapse NOT the first call
            UpdateCrmItems();
        }

        private void _CrmItemsQueueConsumer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            ConsumerCrmItems();
        }

        /// <summary>
        /// This function is designed to produce an item in the list and will automatically pick the one that's supposed to be next displayed.
        /// This isntructs the >Crm< class to display only one item at the time in order of priority
        /// </summary>
        private void ProduceCrmItem(Item item)
        {
            // Null marks an empty kind in the response and is not queued.
            if (item == null)
                return;

            // make the critical section (queue the notification) thread-safe by using the lock statement
            lock (_CrmItemsListLock)
            {
                // don't allow adding the notification that is already added - support for queueing 10 min long lasting items
                if (!_CrmItemsList.Exists(a => (a.Id == item.Id)))
                {
                    // Deduplication is by Id only, so an item still queued from an earlier poll is
                    // not added again.
                    _CrmItemsList.Add(item);
                }
            }
        }
        /// <summary>
        /// This function is designed to pick an item (if any) verify whether this is different from a current one, select items from the list and display tem in an order.
        /// This isntructs the >Crm< class to display only one item at the time in order of priority
        /// </summary>
        private void ConsumerCrmItems()
        {
            // make the consuming (dequeue the easiest way) section thread-safe by using the lock statement
            lock (_CrmItemsListLock)
            {
                // getting item with the highest priority
                Item item = _CrmItemsList.OrderBy(a => a.Priority).FirstOrDefault();
                // An empty queue does nothing, so the consumer timer may keep running idle.
                if (item != null)
                {
                    // find the LAST NEW POPUP ITEM
                    if (item is PopUp)
                    {
                        PopUp latestPopup = item as PopUp;
                        // popup is found in the UpdateCrmItems() => check whether the popup is equal
                        //  HOW IT WORKS: popup is found in the response - the condition checks whether this item is currently opened and if it's not it will be opened 
                        latestPopup.Loaded += (object sender, EventArgs e) =>
                        {
                            PopUp = latestPopup;
                        };
                        latestPopup.Load();
                    }

                    // if the item is different than current - display it
                    if (item is Notification)
                    {
                        if (Notification == null || !Notification.Equals(item))
                        {
                            Notification = item as Notification;
                        }
                    }
                    if (item is TabSpawn)
                    {
                        if (TabSpawn == null || !TabSpawn.Equals(item))
                        {
                            TabSpawn = item as TabSpawn;
                            // Same tray icon rule as the direct path in UpdateCrmItems.
                            if (TabSpawn != null && TabSpawn.IsDismissed == false)
                            {
                                TrayIconManager.Instance.SetTrayIconSet(TrayIconSet.TabSpawn);
                            }
                            else
                            {
                                TrayIconManager.Instance.ResetTrayIconSet();
                            }
                        }
                    }
                    if (item is News)
                    {
                        if (News == null || !News.Equals(item))
                        {
                            News = item as News;
                        }
                    }

                    // The item is removed even if the setter ignored it as dismissed or unchanged.
                    _CrmItemsList.Remove(item);
                }
            }
        }

        public void Start()
        {
            // Startup is delayed by 3 seconds before the first poll.
            Util.SetTimeout(new Action(InitCrmPoller), 3000);
        }

        public void Stop()
        {
            _CrmItemsListConsumer.Stop();
            _crmPollTimer.Stop();
            // Setting null always clears and notifies, since setters only skip dismissed or equal
            // non-null values.
            TabSpawn = null;
            Notification = null;
            News = null;
            PopUp = null;
        }
    }
}
