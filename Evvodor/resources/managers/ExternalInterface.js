// ExternalInterface.js: the program's own pages send their messages to the program with this, the same event as
// ExtendedGeckoWebBrowser.AddExternalInterface (a DOM MessageEvent whose type is the channel of an
// AddMessageEventListener and whose data is a string), which the host does not add on every page.
var ExternalInterface = {};
ExternalInterface.dispatchMessageEvent = function (strType, strData) {
    var objEvent = document.createEvent('MessageEvent');
    if (objEvent.initMessageEvent) {
        objEvent.initMessageEvent(strType, true, true, strData, window.location.protocol + '//' + window.location.host, 1234, window, null);
    } else {
        objEvent = new MessageEvent(strType, { 'view': window, 'bubbles': true, 'cancelable': true, 'data': strData });
    }
    document.dispatchEvent(objEvent);
};
