// assignmentText.js: what the assignment and prompt pages show of the program's data: text as HTML with its web
// addresses as links, and local paths as file URLs.
function text(strValue) {
    return strValue == null ? '' : String(strValue);
}

// Text as HTML, with web addresses as links (a click goes to _objBrowser_Navigating).
function linkify(strValue) {
    var strHtml = text(strValue).replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;').replace(/"/g, '&quot;');
    return strHtml.replace(/https?:\/\/[^\s<]+/g, function (strUrl) { return '<a href="' + strUrl + '">' + strUrl + '</a>'; }).replace(/\n/g, '<br>');
}

function isRemote(strPath) {
    return strPath.indexOf('http://') == 0 || strPath.indexOf('https://') == 0;
}

function fileUrl(strPath) {
    if (isRemote(strPath) || strPath.indexOf('file:') == 0) return strPath;
    strPath = strPath.replace(/\\/g, '/');
    return encodeURI((strPath.charAt(0) == '/' ? 'file://' : 'file:///') + strPath).replace(/#/g, '%23');
}
