<?xml version="1.0" encoding="utf-8"?>
<!-- DatabaseConfigurator: the script that creates the login and the database of a solution on PostgreSQL,
     run on the database host as its administrator (login and password of the system). It gives the values to psql as variables. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="text" encoding="utf-8"/>
  <xsl:template match="/module">#!/bin/sh
# Login and database of the solution (PostgreSQL <xsl:value-of select="database.software.dbver"/>)
PSQL=<xsl:choose><xsl:when test="string(database.software.sqlodbctools)">"<xsl:value-of select="database.software.sqlodbctools"/>/bin/psql"</xsl:when><xsl:otherwise>psql</xsl:otherwise></xsl:choose><xsl:if test="string(database.software.sqlsystempwd)">
PGPASSWORD='<xsl:value-of select="database.software.sqlsystempwd"/>'; export PGPASSWORD</xsl:if>
"$PSQL" -h '<xsl:value-of select="component.database.servername"/>' -p '<xsl:value-of select="database.lornetro.sqlport"/>' -U '<xsl:value-of select="database.software.sqlsystemlogin"/>' -d postgres -v ON_ERROR_STOP=1 \
  -v login='<xsl:value-of select="database.software.sqlinternallogin"/>' -v pwd='<xsl:value-of select="database.software.sqlinternalpwd"/>' -v base='<xsl:value-of select="database.lornetro.sqlbase"/>' &lt;&lt;'EOF'
CREATE ROLE :"login" LOGIN CREATEROLE PASSWORD :'pwd';
CREATE DATABASE :"base" OWNER :"login";
EOF
</xsl:template>
</xsl:stylesheet>
