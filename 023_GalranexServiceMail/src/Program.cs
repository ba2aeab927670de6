/*
 * Entry point that hands the mail service to the Windows service control manager.
 */
using System;
using System.ServiceProcess;

namespace Galranex.Service.Mail;

static class Program
{
    
    [STAThread]
    static void Main()
    {
        ServiceBase.Run(new GalraNexMailService());
    }      
}
