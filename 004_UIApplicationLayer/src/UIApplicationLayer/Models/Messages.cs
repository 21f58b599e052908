namespace UIApplicationLayer.Models;

/// <summary>Sent when the server no longer accepts the user: the layout logs out.</summary>
public class LogOutUserModel
{
    public bool LogOut { get; set; }
}

/// <summary>Sent by a dialog to close the one that is open.</summary>
public class ModalModel
{
    public bool Close { get; set; }
}

/// <summary>Sent when the server's reachability changes.</summary>
public class NotifyInternetModel
{
    public bool IsAvailable { get; set; }
}

/// <summary>Sent to set the title shown above the page.</summary>
public class PageTitleModel
{
    public string Title { get; set; } = string.Empty;
}

/// <summary>The row and the click of an IosContextMenu.</summary>
public class IosContextMenuModel
{
    public Guid Id { get; set; }
    public Microsoft.AspNetCore.Components.Web.MouseEventArgs MouseEvent { get; set; } = new();
}

/// <summary>The items of a student row's context menu.</summary>
public enum StudentContextMenuModel
{
    Modify,
    Delete
}
