// The tracking script of VisitTracker: asks the tracking handler for its image, with the referrer of
// the page, so the visit is recorded. {0} is the handler's URL as a script string; braces are doubled.
(function () {{
    var url = {0};
    var image = new Image(1, 1);
    image.src = url + (url.indexOf('?') < 0 ? '?' : '&') + 'referrer=' + encodeURIComponent(document.referrer) + '&t=' + new Date().getTime();
}})();
