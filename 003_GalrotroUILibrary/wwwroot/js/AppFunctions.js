// The functions that the program's pages call through IJSRuntime.
window.CloseSideMenu = function () {
    document.body.classList.remove('toggle-sidebar');
};

window.ProcessMath = function () {
    if (window.MathJax && window.MathJax.Hub) {
        window.MathJax.Hub.Queue(["Typeset", window.MathJax.Hub]);
    }
};

window.scrollToBottom = function (element) {
    if (element) {
        element.scrollTop = element.scrollHeight;
    }
};

window.scrollToTop = function (element) {
    if (element) {
        element.scrollTop = 0;
    }
};
