namespace LineWorks.Extensions { }
