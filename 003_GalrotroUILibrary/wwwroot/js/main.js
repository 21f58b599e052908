// The layout's behaviour (loaded as a script and imported by the side menu): the back-to-top link shows once the page is scrolled.
document.addEventListener('scroll', function () {
    var link = document.querySelector('.back-to-top');
    if (link) {
        link.classList.toggle('active', window.scrollY > 100);
    }
});
