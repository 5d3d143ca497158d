using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using DentalConfig;

namespace DentalGUIHelper
{
  /// <summary>
  /// Notification Class. Uses the notification window wrapper SolverenNotificationsWindow to show notifications.
  /// </summary>
  public class SolverenNotification
  {
    private static HashSet<string> _oldMessages = new HashSet<string>();

    /// <summary>
    /// Shows a notification with the provided message.
    /// </summary>
    /// <param name="message">Must not be null or empty.</param>
    public static void Show(string message)
    {
      Show(message: message, title: null, icon: null, forceShow: false);
    }

    /// <summary>
    /// Shows a notification with the provided message.
    /// </summary>
    /// <param name="message">Must not be null or empty.</param>
    public static void Show(string message, bool forceShow)
    {
      Show(message: message, title: null, icon: null, forceShow: forceShow);
    }

    /// <summary>
    /// Shows a notification with the provided title and message.
    /// </summary>
    /// <param name="message">Must not be null or empty.</param>
    /// <param name="title">Must not be null or empty.</param>
    public static void Show(string message, string title)
    {
      Show(message: message, title: title, icon: null, forceShow: false);
    }

    /// <summary>
    /// Shows a notification with the provided title and message.
    /// </summary>
    /// <param name="message">Must not be null or empty.</param>
    /// <param name="title">Must not be null or empty.</param>
    public static void Show(string message, string title, bool forceShow)
    {
      Show(message: message, title: title, icon: null, forceShow: forceShow);
    }

    /// <summary>
    /// Shows a notification with the provided title, message and icon.
    /// </summary>
    /// <param name="message">Must not be null or empty.</param>
    /// <param name="title">Must not be null or empty.</param>
    public static void Show(string message, string title, ImageSource icon)
    {
      Show(message: message, title: title, icon: icon, forceShow: false);
    }

    /// <summary>
    /// Shows a notification with the provided title and message and tries to find an icon for the provided iconKeyword.
    /// </summary>
    /// <param name="message">Must not be null or empty.</param>
    /// <param name="title">Must not be null or empty.</param> 
    public static void Show(string message, string title, string iconKeyword)
    {
      Show(message: message, title: title, iconKeyword: iconKeyword, forceShow: false);
    }

    /// <summary>
    /// Shows a notification with the provided title and message.
    /// </summary>
    /// <param name="message">Must not be null or empty.</param>
    /// <param name="title">Must not be null or empty.</param>
    public static void Show(string message, string title, MessageBoxImage icon)
    {
      Show(message: message, title: title, icon: icon, forceShow: false);
    }


    /// <summary>
    /// Shows a notification with the provided title and message.
    /// </summary>
    /// <param name="message">Must not be null or empty.</param>
    /// <param name="title">Must not be null or empty.</param>
    public static void Show(string message, string title, MessageBoxImage icon, bool forceShow)
    {
      string iconKeyword = null;

      switch (icon)
      {
        case MessageBoxImage.Hand:
          iconKeyword = "Error.SolverenNotification";
          break;
        case MessageBoxImage.Asterisk:
          iconKeyword = "Asterix.SolverenNotification";
          break;
        case MessageBoxImage.Question:
          iconKeyword = "Question.SolverenNotification";
          break;
        case MessageBoxImage.Exclamation:
          iconKeyword = "Exclamation.SolverenNotification";
          break;
        default:
          break;
      }

      Show(message: message, title: title, iconKeyword: iconKeyword, forceShow: forceShow);
    }


    /// <summary>
    /// Shows a notification with the provided title and message and tries to find an icon for the provided iconKeyword.
    /// </summary>
    /// <param name="message">Must not be null or empty.</param>
    /// <param name="title">Must not be null or empty.</param>
    public static void Show(string message, string title, string iconKeyword, bool forceShow)
    {
      //make sure the show is done via the GUI thread
      Dispatcher dispatcher =
          (System.Windows.Application.Current != null) ? System.Windows.Application.Current.Dispatcher : null;

      if (dispatcher != null && !dispatcher.CheckAccess())
      {
        dispatcher.BeginInvoke((System.Action)(() => Show(message, title, iconKeyword, forceShow)), DispatcherPriority.Render);
        return;
      }

      Show(message: message, title: title, icon: (ImageSource)ConfigBase.Icon[iconKeyword], forceShow: forceShow);
    }


    /// <summary>
    /// Shows a notification with the provided title and message and tries to find an icon for the provided iconKeyword.
    /// </summary>
    /// <param name="message">Must not be null or empty.</param>
    /// <param name="title">Must not be null or empty.</param>
    public static void Show(string message, string title, ImageSource icon, bool forceShow)
    {
      if (SolverenNotificationsWindow.Instance == null)
      {
        throw new System.ArgumentException(@"Can't show notification because no NotificationWindow exists.");
      }

      if (!ConfigBase.ApplicationSettings.ShowHelpNotifications && !forceShow)
        return;

      lock (_oldMessages)
      {
        if (!_oldMessages.Add(message))
        {
          if (!forceShow) return;
        }
      }

      icon = icon ??                                           //use null if possible
          (ImageSource)ConfigBase.Icon[message + ".Icon"] ??   //try to find a message linked icon as alternative
          (ImageSource)ConfigBase.Icon[title + ".Icon"];       //try to find a title linked icon as alternative

      if (string.IsNullOrEmpty(title)) { ConfigBase.Translation.TryTranslate(message + ".Title", ref title); }//first look for an explicit title
      else { title = ConfigBase.Translation[title]; }

      message = ConfigBase.Translation[message];

      SolverenNotificationsWindow.Instance.AddNotification(new Notification(title, message, icon));
    }

    /// <summary>
    /// Closes the notification with the same message.
    /// </summary>
    /// <param name="message">The message of all matching notifications.</param>
    public static void Hide(string message)
    {
      Hide(message, null);
    }

    /// <summary>
    /// Closes all notifications.
    /// </summary>
    public static void HideAll()
    {
      SolverenNotificationsWindow.Instance.RemoveNotificationAll();
    }

    /// <summary>
    /// Closes the notification with the same message.
    /// </summary>
    /// <param name="message">The message of all matching notifications.</param>
    /// <param name="title">The title of all matching notifications.</param>
    public static void Hide(string message, string title)
    {
      if (string.IsNullOrEmpty(title)) { ConfigBase.Translation.TryTranslate(message + ".Title", ref title); }//first look for an explicit title
      else { title = ConfigBase.Translation[title]; }

      message = ConfigBase.Translation[message];

      SolverenNotificationsWindow.Instance.RemoveNotification(message, title);
    }

    public static void Initialize()
    {
      SolverenNotificationsWindow window = SolverenNotificationsWindow.Instance;
    }
  }
}
