/*
 * Adapts the shared user view model for an anonymous user, who skips synchronization: finishing a
 * library load runs the sync-complete steps at once.
 */
namespace evranex.com.magic.vm {
    using System;

    public class AnonymousUserVM : BaseUserVM {
    public AnonymousUserVM ()
      : base() {
    }

    public override void PrepareView() {
      LoadAllAlreadyDownloadedThumbnails();
      PopupViewModel.Instance.DisplayMessagePopup = false;
      DispatchProductsAddedEvent();
    }

    public override void LibraryLoaded() {
      base.LibraryLoaded();
      // Called directly with null arguments; no synchronization event is awaited.
      OnSynchronizeComplete(null, null);
    }

    public override void Dispose() {
      base.Dispose();
    }

    protected override void OnSynchronizeComplete(object sender, EventArgs e) {
      base.OnSynchronizeComplete(sender, e);
      FiltersViewModel.Instance.LoadFilterView();
      HeaderPanelVM.Instance.SyncFlag = false;
    }
  }
}
