# Writes the mail settings the wizard collected ($mail, a mail wizard helper) into the site's
# web.config ($webConfig): the SMTP server and its login, and the editor's addresses and the site's
# address. Dot-sourced by the site scripts of this folder, inside their bulk install.
param(
    [int]$uiLevel = 5
)

Update-LormeVexXmlFile -TargetFilePath $webConfig -ModificationFilePath (Join-Path $scriptFolder "MailSettings.xml")
Set-LormeVexXmlAttribute -TargetFilePath $webConfig -ElementXPath "/configuration/lormeVexServerMail/smtp" -AttributeName "serverAddress" -AttributeValue $mail.SmtpServerAddress
Set-LormeVexXmlAttribute -TargetFilePath $webConfig -ElementXPath "/configuration/lormeVexServerMail/smtp" -AttributeName "serverPort" -AttributeValue $mail.SmtpServerPort
Set-LormeVexXmlAttribute -TargetFilePath $webConfig -ElementXPath "/configuration/lormeVexServerMail/smtp" -AttributeName "authMode" -AttributeValue $mail.SmtpServerAuthMode
if ($mail.SmtpAccount)
{
    Set-LormeVexXmlAttribute -TargetFilePath $webConfig -ElementXPath "/configuration/lormeVexServerMail/smtp" -AttributeName "account" -AttributeValue $mail.SmtpAccount
}
if ($mail.SmtpPassword)
{
    Set-LormeVexXmlAttribute -TargetFilePath $webConfig -ElementXPath "/configuration/lormeVexServerMail/smtp" -AttributeName "password" -AttributeValue $mail.SmtpPassword
}
Set-LormeVexXmlAttribute -TargetFilePath $webConfig -ElementXPath "/configuration/lormeVexServerMail/editor" -AttributeName "mailFromAddress" -AttributeValue $mail.MailFromAddress
Set-LormeVexXmlAttribute -TargetFilePath $webConfig -ElementXPath "/configuration/lormeVexServerMail/editor" -AttributeName "defaultFromAddress" -AttributeValue $mail.DefaultFromAddress
if ($mail.DefaultFromName)
{
    Set-LormeVexXmlAttribute -TargetFilePath $webConfig -ElementXPath "/configuration/lormeVexServerMail/editor" -AttributeName "defaultFromName" -AttributeValue $mail.DefaultFromName
}
Set-LormeVexXmlAttribute -TargetFilePath $webConfig -ElementXPath "/configuration/lormeVexServerMail/editor" -AttributeName "webSiteUrl" -AttributeValue $mail.WebSiteUrl
